/*
 * Holds the puzzle grid as a list of rows, each a list of box GameObjects indexed [row][column],
 * with row 0 at the bottom: gravity moves boxes to lower row numbers and down in world space.
 * Empty cells are null, and every box is expected to carry a BoxController whose Type, flags and
 * coordinates drive each decision. Pop marks and destroys runs of three or more of one type.
 * FillInEmptySpace lets ordinary boxes fall and drones rise into the gaps, recording glass damage
 * that ShowCrackedAndBrokenGlassBox later displays. Every move in the fill passes goes through
 * Swap, which keeps each box's stored coordinates equal to its table position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The outer list index is the row and the inner index is the column. Rows are assumed to be
    /// the same length, because MarkVerticalToPop takes the column count from row 0.
    /// </summary>
    public class BoxTable : List<List<GameObject>>
    {
        public BoxTable()
        {
        }

        /// <summary>
        /// Builds a table of rows by columns, with every cell null. Zero rows gives an empty table,
        /// and zero columns gives empty rows.
        /// </summary>
        public BoxTable(int rows, int columns)
        {
            for (int row = 0; row < rows; row++)
            {
                var rowList = new List<GameObject>();

                for (int column = 0; column < columns; column++)
                {
                    rowList.Add(null);
                }
                base.Add(rowList);
            }
        }

        /// <summary>
        /// Scans the rows in order and returns the first box whose BoxController.Rect contains the
        /// point, or null if none does. With findBoxUnder set, a box whose transform position
        /// equals the point exactly is skipped, so another box whose rect also covers that point is
        /// returned instead.
        /// </summary>
        public GameObject Find(Vector2 position, bool findBoxUnder = false)
        {
            foreach (var list in this)
            {
                foreach (var gameObject in list)
                {
                    if (gameObject != null)
                    {
                        if (gameObject.GetComponent<BoxController>().Rect.Contains(position))
                        {
                            if (!findBoxUnder || (Vector2)gameObject.transform.position != position)
                            {
                                return gameObject;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True when the only boxes left are Bomb, Magnet, Asteroid and Clone boxes. A table with
        /// only null cells also counts as cleared.
        /// </summary>
        public bool IsCleared()
        {
            foreach (var list in this)
            {
                foreach (var gameObject in list)
                {
                    if (gameObject != null && gameObject.GetComponent<BoxController>().Type != BoxTypeEnum.Bomb && gameObject.GetComponent<BoxController>().Type != BoxTypeEnum.Magnet
                        && gameObject.GetComponent<BoxController>().Type != BoxTypeEnum.Asteroid && gameObject.GetComponent<BoxController>().Type != BoxTypeEnum.Clone)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Checks every BoxTypeEnum value. The table is valid only when each counted type appears
        /// zero times or at least three times.
        /// </summary>
        public bool IsValid()
        {
            foreach (BoxTypeEnum type in Enum.GetValues(typeof(BoxTypeEnum)))
            {
                if (!ValidNumberOfBoxes(type))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Counting stops early at three. For example, one or two boxes of a type return false,
        /// while zero, three or more return true.
        /// </summary>
        private bool ValidNumberOfBoxes(BoxTypeEnum type)
        {
            // These types are exempt from the count rule.
            if (type == BoxTypeEnum.Teleportation || type == BoxTypeEnum.Asteroid || type == BoxTypeEnum.Grid || type == BoxTypeEnum.Magnet || type == BoxTypeEnum.Clone || type == BoxTypeEnum.Bomb)
            {
                return true;
            }

            int boxCount = 0;
            foreach (var list in this)
            {
                foreach (var gameObject in list)
                {
                    if (gameObject != null && gameObject.GetComponent<BoxController>().Type == type)
                    {
                        boxCount++;
                        if (boxCount == 3)
                        {
                            return true;
                        }
                    }
                }
            }

            if (boxCount == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a new list of the matching boxes in row-major order. The list is empty when
        /// nothing matches.
        /// </summary>
        public List<GameObject> FindType(BoxTypeEnum type)
        {
            List<GameObject> boxes = new List<GameObject>();
            foreach (var list in this)
            {
                foreach (var gameObject in list)
                {
                    if (gameObject != null && gameObject.GetComponent<BoxController>().Type == type)
                    {
                        boxes.Add(gameObject);
                    }
                }
            }
            return boxes;
        }

        /// <summary>
        /// Note the argument order: column comes before row for each cell. A moved box gets
        /// SetCoordinates(row, column) so its stored position matches the table, while a null cell
        /// is moved without any update.
        /// </summary>
        public void Swap(int column1, int row1, int column2, int row2)
        {
            var tmp = this[row1][column1];
            this[row1][column1] = this[row2][column2];
            if (this[row1][column1] != null)
            {
                this[row1][column1].GetComponent<BoxController>().SetCoordinates(row1, column1);
            }
            this[row2][column2] = tmp;
            if (tmp != null)
            {
                this[row2][column2].GetComponent<BoxController>().SetCoordinates(row2, column2);
            }
        }


        /// <summary>
        /// Both marking passes are stored in variables before they are combined, so each one always
        /// runs. Writing MarkHorizontalToPop() || MarkVerticalToPop() would skip vertical marking
        /// whenever a row matched. A box in both a row run and a column run is only flagged, so it
        /// is destroyed once.
        /// </summary>
        public bool Pop()
        {
            var horizontalMatched = MarkHorizontalToPop();
            var verticalMatched = MarkVerticalToPop();

            var matched = horizontalMatched || verticalMatched;

            // Each marked box is destroyed through BoxController.Destroy and its cell is set to
            // null, leaving holes for the fill passes.
            if (matched)
            {
                for (var row = 0; row < this.Count(); row++)
                {
                    for (var column = 0; column < this[row].Count(); column++)
                    {
                        if (this[row][column] != null)
                        {
                            if (this[row][column].GetComponent<BoxController>().MarkedToPop)
                            {
                                this[row][column].GetComponent<BoxController>().Destroy();
                                this[row][column] = null;
                            }
                        }
                    }
                }
            }

            return matched;
        }

        /// <summary>
        /// For each row, groups column indexes by box type, prunes each group to runs of three or
        /// more adjacent columns, and marks those boxes. Nulls, Asteroids and broken boxes are left
        /// out of the groups, so they break runs. For example, columns 0, 1 and 2 of one type with
        /// column 1 broken leave only 0 and 2, which are not adjacent.
        /// </summary>
        public bool MarkHorizontalToPop()
        {
            bool matched = false;

            for (var row = 0; row < this.Count(); row++)
            {
                // A fresh dictionary is used for each row. Its lists are filled in ascending
                // column order, which RemoveNonconsecutiveIndexes relies on.
                Dictionary<BoxTypeEnum, List<int>> matchingBoxes = new Dictionary<BoxTypeEnum, List<int>>();

                for (var column = 0; column < this[row].Count(); column++)
                {
                    if (this[row][column] != null && this[row][column].GetComponent<BoxController>().Type != BoxTypeEnum.Asteroid)
                    {
                        if (this[row][column].GetComponent<BoxController>().isBroken) { continue; }
                        if (!matchingBoxes.ContainsKey(this[row][column].GetComponent<BoxController>().Type))
                        {
                            matchingBoxes.Add(this[row][column].GetComponent<BoxController>().Type, new List<int>() { column });
                        }
                        else
                        {
                            matchingBoxes[this[row][column].GetComponent<BoxController>().Type].Add(column);
                        }
                    }
                }
                RemoveNonconsecutiveIndexes(matchingBoxes);

                for (var column = 0; column < this[row].Count(); column++)
                {
                    // Every surviving index was added from a non-null cell, so the cell
                    // dereferenced below holds a box.
                    List<int> indexes = matchingBoxes.SelectMany(x => x.Value).ToList<int>();

                    if (indexes.Contains(column))
                    {
                        this[row][column].GetComponent<BoxController>().MarkedToPop = true;
                        matched = true;
                    }
                }
            }
            return matched;
        }

        /// <summary>
        /// Works like MarkHorizontalToPop with rows and columns exchanged, grouping row indexes
        /// within each column. It needs at least one row, because the column count is read from
        /// this[0].
        /// </summary>
        public bool MarkVerticalToPop()
        {
            bool matched = false;

            for (int column = 0; column < this[0].Count; column++)
            {
                Dictionary<BoxTypeEnum, List<int>> matchingBoxes = new Dictionary<BoxTypeEnum, List<int>>();

                for (var row = 0; row < this.Count(); row++)
                {
                    GameObject go = this[row][column];
                    if (go != null && go.GetComponent<BoxController>().Type != BoxTypeEnum.Asteroid)
                    {
                        if (go.GetComponent<BoxController>().isBroken) { continue; }
                        if (!matchingBoxes.ContainsKey(go.GetComponent<BoxController>().Type))
                        {
                            matchingBoxes.Add(go.GetComponent<BoxController>().Type, new List<int>() { row });
                        }
                        else
                        {
                            matchingBoxes[go.GetComponent<BoxController>().Type].Add(row);
                        }
                    }
                }
                RemoveNonconsecutiveIndexes(matchingBoxes);

                for (int row = 0; row < this.Count(); row++)
                {
                    List<int> indexes = matchingBoxes.SelectMany(x => x.Value).ToList<int>();

                    if (indexes.Contains(row))
                    {
                        this[row][column].GetComponent<BoxController>().MarkedToPop = true;
                        matched = true;
                    }
                }
            }
            return matched;
        }


        /// <summary>
        /// Runs gravity first, then drones. The |= operator does not short-circuit, so the drone
        /// pass runs even when gravity already moved something. Returns true if either pass moved a
        /// box.
        /// </summary>
        public bool FillInEmptySpace(List<GameObject> teleportationBoxes)
        {
            bool isFilled = GravityFillInEmptySpace(teleportationBoxes);
            isFilled |= AntiGravityFillInEmptySpace(teleportationBoxes);

            //if none of the rows have free spaces, we can now clear the glassbox positions
            ClearOnTopOfFallingIncubator();

            return isFilled;
        }

        /// <summary>
        /// Drops the box in the cell above (row+1) into each empty cell. It works from the
        /// second-highest row downward, so a box that has just moved can drop again into an empty
        /// cell below it in the same pass. The method calls itself until a pass moves nothing, and
        /// it returns whether its own first pass moved anything.
        /// </summary>
        public bool GravityFillInEmptySpace(List<GameObject> teleportationBoxes)
        {
            bool isFilled = false;
            for (int row = this.Count - 2; row >= 0; row--)
            {
                List<GameObject> list = this[row];

                for (int column = 0; column < list.Count(); column++)
                {
                    if (list[column] == null)
                    {
                        if (this[row + 1][column] != null)
                        {
                            BoxController boxController = this[row + 1][column].GetComponent(typeof(BoxController)) as BoxController;
                            // Asteroid, Police, Drone and Magnet boxes never fall.
                            if (boxController.Type == BoxTypeEnum.Asteroid || boxController.Type == BoxTypeEnum.Police || boxController.Type == BoxTypeEnum.Drone || boxController.Type == BoxTypeEnum.Magnet)
                            {
                                continue;
                            }

                            // An empty cell whose row and column a teleportation box reports as
                            // its own is not filled.
                            GameObject teleportationBox = teleportationBoxes.FirstOrDefault(x => x.GetComponent<BoxController>().Column == column &&
                                x.GetComponent<BoxController>().Row == row);

                            if (teleportationBox != null)
                            {
                                continue;
                            }

                            // The falling box stays put if a magnet sits directly above it or on
                            // either side of it. These are the same neighbors ShouldStickToMagnet
                            // checks for non-drones.
                            if (((row + 2 <= base.Count - 1 && this[row + 2][column] != null) && this[row + 2][column].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet) ||
                                (column > 0 && this[row + 1][column - 1] != null && this[row + 1][column - 1].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet) ||
                                (column < list.Count - 1 && this[row + 1][column + 1] != null && this[row + 1][column + 1].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet))
                            {
                                continue;
                            }


                            // The movement is queued before the swap. The crack check runs while
                            // the box is still at row+1, so it reads the layout from before the
                            // move.
                            boxController.MoveCumulatively(new Vector2(0, -GameHelper.Singleton.CellWidth));
                            CheckForCracksInGlass(row + 1, column);
                            Swap(column, row, column, row + 1);
                            isFilled = true;
                        }
                    }
                }
            }

            if (isFilled)
            {
                GravityFillInEmptySpace(teleportationBoxes);
            }
            return isFilled;
        }

        /// <summary>
        /// Called with the position of a box that is about to fall one cell. If that box is an
        /// Incubator, the box resting on it is flagged isOnTopOfFallingIncubator, and the incubator
        /// becomes cracked, or broken if it was already cracked. Example: an incubator that falls
        /// in two separate calls gets isCracked on the first and isBroken on the second, which
        /// returns before the recursion.
        /// </summary>
        public void CheckForCracksInGlass(int row, int column)
        {
            var go = this[row][column];
            BoxController boxController = go.GetComponent<BoxController>();
            if (boxController.Type == BoxTypeEnum.Incubator)
            {
                if (row + 1 < base.Count && this[row + 1][column] != null)
                {
                    this[row + 1][column].GetComponent<BoxController>().isOnTopOfFallingIncubator = true;
                }
                if (boxController.isCracked)
                {
                    boxController.isBroken = true;
                    return;
                }
                boxController.isCracked = true;
            }
            // When the cell below is empty and a box sits two cells below, the falling box will
            // land on that box, so the lower box gets the same check. A box flagged as riding a
            // falling incubator skips this, so following the incubator down does not crack it
            // again.
            if (row - 2 >= 0 && (this[row - 2][column] != null) && (this[row - 1][column] == null) && !this[row][column].GetComponent<BoxController>().isOnTopOfFallingIncubator)
            {
                CheckForCracksInGlass(row - 2, column);
            }
            return;
        }

        /// <summary>
        /// Resets the flag on every box after both fill passes. As a result, the flag lasts only
        /// through one FillInEmptySpace call, and calling GravityFillInEmptySpace directly leaves
        /// it set.
        /// </summary>
        private void ClearOnTopOfFallingIncubator()
        {
            foreach (var list in this)
            {
                foreach (var go in list)
                {
                    if (go != null)
                    {
                        BoxController boxController = go.GetComponent<BoxController>();
                        boxController.isOnTopOfFallingIncubator = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the damage recorded by CheckForCracksInGlass by activating the Crack and Broken
        /// child objects and starting the Shatter animation, with a sound for each box. In this
        /// class isBroken is set only on boxes that are already cracked, so a broken box plays both
        /// the crack and break sounds. Each call repeats this for every damaged box still in the
        /// table.
        /// </summary>
        public void ShowCrackedAndBrokenGlassBox()
        {
            foreach (var list in this)
            {
                foreach (var go in list)
                {
                    if (go != null)
                    {
                        BoxController boxController = go.GetComponent<BoxController>();
                        if (boxController.isCracked)
                        {
                            AudioHelper.Singleton.PlayGlassCrackAudio();
                            GameObject crackObject = boxController.transform.Find("Crack").gameObject;
                            crackObject.SetActive(true);
                        }

                        if (boxController.isBroken)
                        {
                            GameHelper.Singleton.GlassBoxBroke = true;
                            AudioHelper.Singleton.PlayGlassBreakAudio();
                            GameObject brokenObject = boxController.transform.Find("Broken").gameObject;
                            brokenObject.SetActive(true);
                            Animator animator = go.transform.Find("ShatterAnimation").GetComponent<Animator>();
                            animator.SetBool("Shatter", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts every box of one type, unlike ValidNumberOfBoxes, which stops at three.
        /// </summary>
        public int GetNumberOfBoxTypes(BoxTypeEnum type)
        {
            int count = 0;
            foreach (var list in this)
            {
                foreach (var go in list)
                {
                    if (go != null && go.GetComponent<BoxController>().Type == type)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Mirrors GravityFillInEmptySpace for drones: each drone rises into an empty cell above
        /// it, and every other type is skipped. Rows are scanned upward, so a drone can climb
        /// several cells in one pass. The method recurses until a pass moves nothing.
        /// </summary>
        public bool AntiGravityFillInEmptySpace(List<GameObject> teleportationBoxes)
        {
            bool isFilled = false;
            for (int row = 0; row <= this.Count() - 2; row++)
            {
                List<GameObject> list = this[row];
                for (int column = 0; column < list.Count(); column++)
                {
                    if (list[column] != null && this[row + 1][column] == null)
                    {
                        BoxController boxController = this[row][column].GetComponent(typeof(BoxController)) as BoxController;
                        if (boxController.Type != BoxTypeEnum.Drone)
                        {
                            continue;
                        }

                        // As in the gravity pass, a teleportation box at the empty destination
                        // cell blocks the move.
                        GameObject teleportationBox = teleportationBoxes.FirstOrDefault(x => x.GetComponent<BoxController>().Column == column &&
                            x.GetComponent<BoxController>().Row == row + 1);

                        if (teleportationBox != null)
                        {
                            continue;
                        }

                        // A drone sticks to a magnet directly below it or on either side of it.
                        if ((row - 1 >= 0 && this[row - 1][column] != null && this[row - 1][column].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet) ||
                            (column > 0 && this[row][column - 1] != null && this[row][column - 1].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet) ||
                            (column < list.Count - 1 && this[row][column + 1] != null && this[row][column + 1].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet))
                        {
                            continue;
                        }
                        var distance = GameHelper.Singleton.CellWidth;
                        // Reaching the top row moves the drone six cell widths instead of one and
                        // raises BoxFlewAway. The table still holds the drone in the top row, and
                        // since the outer loop stops at Count-2, it is never moved from there.
                        if (row + 1 == base.Count - 1)
                        {
                            // Drone should fly further than the last row.
                            distance = GameHelper.Singleton.CellWidth * 6;
                            GameHelper.Singleton.BoxFlewAway = true;
                        }

                        boxController.MoveCumulatively(new Vector2(0, distance));
                        Swap(column, row, column, row + 1);
                        isFilled = true;
                    }
                }
            }

            if (isFilled)
            {
                AntiGravityFillInEmptySpace(teleportationBoxes);
            }
            return isFilled;
        }

        /// <summary>
        /// Hides the arrow child named after the MoveArrow value and resets MoveArrow to None. The
        /// method returns after the first box found with an arrow, so at most one arrow is cleared
        /// per call.
        /// </summary>
        public void ClearMoveArrows()
        {
            foreach (var list in this)
            {
                foreach (var go in list)
                {
                    if (go != null)
                    {
                        BoxController boxController = go.GetComponent<BoxController>();
                        if (boxController.MoveArrow != Arrow.None)
                        {
                            GameObject arrowObject = boxController.transform.Find(boxController.MoveArrow.ToString()).gameObject;
                            arrowObject.SetActive(false);
                            boxController.MoveArrow = Arrow.None;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-drone sticks to a magnet directly above it (row+1), and a drone sticks to one
        /// directly below it (row-1). Both kinds stick to magnets to the left or right.
        /// </summary>
        public bool ShouldStickToMagnet(int row, int column, bool isDrone)
        {
            if ((!isDrone && IsMagnet(row + 1, column)) || (isDrone && IsMagnet(row - 1, column)) || IsMagnet(row, column - 1) || IsMagnet(row, column + 1))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The bounds come from GameHelper.Singleton.Rows and Columns rather than from the table's
        /// own size. Neighbors outside the grid return false only while those values match the
        /// table.
        /// </summary>
        private bool IsMagnet(int row, int column)
        {
            if (row < GameHelper.Singleton.Rows && row >= 0 && column < GameHelper.Singleton.Columns && column >= 0 && this[row][column] != null && this[row][column].GetComponent<BoxController>().Type == BoxTypeEnum.Magnet)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Prunes each type's ascending index list to runs of three or more consecutive values, and
        /// drops any type whose list ends up shorter than three. prevMatch counts the adjacent
        /// pairs in the current run, so 0 means a run of one and 1 a run of two. Example:
        /// [0,1,2,4,5] keeps 0, 1 and 2, because prevMatch has reached 2 when the break at 4 comes.
        /// At the end it removes 4 and 5, whose run stopped at prevMatch 1.
        /// </summary>
        private void RemoveNonconsecutiveIndexes(Dictionary<BoxTypeEnum, List<int>> matchingBoxes)
        {
            for (int matchingBoxesIndex = 0; matchingBoxesIndex < matchingBoxes.Count(); matchingBoxesIndex++)
            {
                // The list is copied to an array so that removals from the live list do not shift
                // the indexes being scanned.
                var indexes = matchingBoxes.ElementAt(matchingBoxesIndex).Value.ToArray();
                int prevMatch = 0;

                for (int i = 1; i < indexes.Length; i++)
                {
                    if (indexes[i] == indexes[i - 1] + 1)
                    {
                        prevMatch++;
                    }
                    else if (prevMatch == 1)
                    {
                        // A run of two has just ended at i-1, so both of its members are removed.
                        matchingBoxes.ElementAt(matchingBoxesIndex).Value.Remove(indexes[i - 2]);
                        matchingBoxes.ElementAt(matchingBoxesIndex).Value.Remove(indexes[i - 1]);
                        prevMatch = 0;
                    }
                    else if (prevMatch == 0)
                    {
                        // A lone index sits at i-1, so it is removed.
                        matchingBoxes.ElementAt(matchingBoxesIndex).Value.Remove(indexes[i - 1]);
                        prevMatch = 0;
                    }
                    else
                    {
                        // A run of three or more has ended, so it is kept.
                        prevMatch = 0;
                    }

                    // The run still in progress at the last index has no later break to trigger
                    // its removal, so a short final run is removed here.
                    if (i == indexes.Length - 1 && prevMatch == 0)
                    {
                        matchingBoxes.ElementAt(matchingBoxesIndex).Value.Remove(indexes[i]);
                    }
                    else if (i == indexes.Length - 1 && prevMatch == 1)
                    {
                        matchingBoxes.ElementAt(matchingBoxesIndex).Value.Remove(indexes[i]);
                        matchingBoxes.ElementAt(matchingBoxesIndex).Value.Remove(indexes[i - 1]);
                    }
                }

                // This also removes single-index lists, which the loop above never examines.
                // Decrementing the index stops the next entry from being skipped after the
                // removal.
                if (matchingBoxes.ElementAt(matchingBoxesIndex).Value.Count < 3)
                {
                    matchingBoxes.Remove(matchingBoxes.ElementAt(matchingBoxesIndex).Key);
                    matchingBoxesIndex--;
                }
            }
        }
    }
}
