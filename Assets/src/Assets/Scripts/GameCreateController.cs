/*
 * Drives the puzzle editor scene. On wake it loads prefabs, takes the moves controller out of play
 * mode, and lays out the header buttons, a paged toolbar of tool boxes, the editing grid and the
 * page dots, all parented to this object. Tapping a tool box selects it through OnBoxSelect, and a
 * grid cell then places that box through OnGridCellMouseDown; header buttons route through
 * OnButtonSelect to set a mode, validate and test, or save with a name prompt. Each frame a
 * one-finger drag starting in the toolbar scrolls every tool box and, on release, snaps back or
 * turns a page. Enabling subscribes UnlockBoxes to the user item fetch, and disabling
 * unsubscribes; most shared state lives in the GameHelper singleton.
 */
using Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    public class GameCreateController : GameBaseController
    {
        #region Fields
        /// <summary>
        /// Grid cell prefab; every cell of the editing grid is an instance of it.
        /// </summary>
        private GameObject _gridBox;
        /// <summary>
        /// Dot prefab, instanced once per tool page.
        /// </summary>
        private GameObject _scrollDot;
        /// <summary>
        /// Dot i marks tool page i, so after RenderPageDots this holds TotalToolPages + 1 entries.
        /// </summary>
        private List<GameObject> _pageDots = new List<GameObject>();
        /// <summary>
        /// Holds the Move, Trash, Test and Save prefabs in that order until RenderHeaderButtons
        /// swaps each for its scene instance.
        /// </summary>
        private List<GameObject> _buttons;
        private float _cameraZ;                                                 // Distance from camera to this game object
        private Rect _toolBarRect;                                              // Holds rectangle representing coordinates of the entire tools bar
        private Vector3 _originalPosition;                                      // Temporarily holds original position of the first box during the scroll
        private Vector3 _previousTouchPosition;                                // Holds position of the previous touch
        private float _startTime;                                               // Holds time of the start of the scroll event
        private bool _scrollingDrag;                                            // Indicator that we are scrolling
        #endregion Fields

        protected override void AwakeInternal()
        {
            _gridBox = Resources.Load("Prefabs/Grid", typeof(GameObject)) as GameObject;
            _scrollDot = Resources.Load("Prefabs/ScrollDot", typeof(GameObject)) as GameObject;

            _buttons = new List<GameObject>();
            _buttons.Add(Resources.Load("Prefabs/Move", typeof(GameObject)) as GameObject);
            _buttons.Add(Resources.Load("Prefabs/Trash", typeof(GameObject)) as GameObject);
            _buttons.Add(Resources.Load("Prefabs/Test", typeof(GameObject)) as GameObject);
            _buttons.Add(Resources.Load("Prefabs/Save", typeof(GameObject)) as GameObject);

            _gridTable = new BoxTable();

            // Used as the z of screen points so ScreenToWorldPoint lands on this object's plane
            // and touch deltas come out in world units.
            _cameraZ = this.transform.position.z - Camera.main.transform.position.z;

            // Spans the full screen width and one cell of height, starting half a header offset
            // above the bottom edge; only touches that begin inside it start a scroll.
            _toolBarRect =
                new Rect(GameHelper.Singleton.LeftLowerCorner.x, GameHelper.Singleton.LeftLowerCorner.y + GameHelper.Singleton.HeightOffset / 2, GameHelper.Singleton.ScreenWidth, GameHelper.Singleton.CellWidth);

            _movesController.SwitchPlayMode(false);

            RenderHeaderButtons();
            RenderToolBoxes();
            RenderGridTable();
            RenderPageDots();
        }

        /// <summary>
        /// Callback for the user's item list. A pro version item enables every tool box from index
        /// 3 on; otherwise each item enables the box of its parsed type, and a Container item
        /// enables both Red and Purple. Enum.Parse ignores case but throws on a name with no
        /// BoxTypeEnum member, and First throws if no tool box has that type.
        /// </summary>
        private void UnlockBoxes(IEnumerable<UserItem> items)
        {
            List<BoxTypeEnum> earnedBoxes = new List<BoxTypeEnum>();
            Debug.Log("Fetched users items");
            if (items.Any(x => x.Name == BoxTypeEnum.ProVersion.ToString().ToLower()))
            {
                // Boxes 0 to 2 are enabled at render time, so only the rest need enabling here.
                // The earned list is replaced by one holding just ProVersion, and this path adds
                // nothing to earnedBoxes, so no notice is shown.
                for (int i = 3; i < _boxes.Count; i++)
                {
                    _boxes[i].GetComponent<BoxController>().Enable(true);
                    GameHelper.Singleton.EarnedBoxes = new List<BoxTypeEnum>();
                    GameHelper.Singleton.EarnedBoxes.Add(BoxTypeEnum.ProVersion);
                }
            }
            else
            {
                foreach (var item in items)
                {
                    BoxTypeEnum type = (BoxTypeEnum)Enum.Parse(typeof(BoxTypeEnum), item.Name, true);
                    if (type == BoxTypeEnum.Container)
                    {
                        _boxes.First(x => x.GetComponent<BoxController>().Type == BoxTypeEnum.Red).GetComponent<BoxController>().Enable(true);
                        _boxes.First(x => x.GetComponent<BoxController>().Type == BoxTypeEnum.Purple).GetComponent<BoxController>().Enable(true);
                    }
                    else
                    {
                        _boxes.First(x => x.GetComponent<BoxController>().Type == type).GetComponent<BoxController>().Enable(true);
                    }

                    // Only items unlocked by the user's points and not yet recorded count as newly
                    // earned, so each one triggers the notice once.
                    if (item.AcquiredVia == AcquiredVia.Points && !GameHelper.Singleton.EarnedBoxes.Contains(type))
                    {
                        List<BoxTypeEnum> earned = GameHelper.Singleton.EarnedBoxes;
                        earned.Add(type);
                        GameHelper.Singleton.EarnedBoxes = earned;
                        earnedBoxes.Add((BoxTypeEnum)Enum.Parse(typeof(BoxTypeEnum), item.Name, true));
                    }
                }
            }

            // A drone messenger is spawned at the origin only when this fetch produced newly
            // earned boxes.
            if (earnedBoxes.Count > 0)
            {
                GameObject droneMessenger = Resources.Load("Prefabs/DroneMessenger", typeof(GameObject)) as GameObject;
                droneMessenger = Instantiate<GameObject>(droneMessenger, new Vector3(0, 0, 0), Quaternion.identity);
                droneMessenger.GetComponent<DroneMessengerController>().ShowItemsEarned(earnedBoxes);
            }
        }

        protected override void StartInternal() { }

        /// <summary>
        /// Marks Create as the loaded scene, clears the selected button and every highlight, then
        /// subscribes before requesting items so UnlockBoxes receives the result.
        /// </summary>
        protected override void OnEnableInternal()
        {
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.Create;
            GameHelper.Singleton.SelectedButton = ButtonTypeEnum.None;
            ResetBoxesAndButtons();
            itemProvider.onGetUserItemsCallback += new ItemProvider.GetUserItemsMethod(UnlockBoxes);
            itemProvider.GetUserItems();
            _mainButtonsController.OnSceneChange += new MainButtonsController.CanChangeScene(GameController_OnSceneChange);
            _mainButtonsController.ClearEarnedBoxesNotification();
        }

        protected override void OnDisableInternal()
        {
            // Removing a freshly built delegate works because C# delegate equality compares target
            // and method; without it, each re-enable would add another handler, and UnlockBoxes
            // would run once more per fetch.
            _mainButtonsController.OnSceneChange -= new MainButtonsController.CanChangeScene(GameController_OnSceneChange);
            itemProvider.onGetUserItemsCallback -= new ItemProvider.GetUserItemsMethod(UnlockBoxes);
        }

        protected override void UpdateInternal()
        {
            // While a message box is open or the main panel is expanded, toolbar touches are
            // ignored.
            if (GameHelper.Singleton.MsgBox || GameHelper.Singleton.MainPanelExpanded ) { return; }

            ScrollToolBar();
        }

        public override void Enable(string puzzleName)
        {
            base.Enable(puzzleName);
            // The name "new" starts an empty, unnamed puzzle with one move and sets the move
            // counter to match. Any other name loads that puzzle, which fills _moves and
            // _currentMove through the ref parameters, starting from current move 0.
            if (puzzleName.Equals("new"))
            {
                _puzzleName = string.Empty;
                DeleteLoadedGameTempFile(_puzzleName);
                ClearGameScene();
                _currentMove = _moves = 1;
                _movesController.SetTotalMoves(_moves);
            }
            else
            {
                _currentMove = 0;
                LoadGame(ref _moves, ref _currentMove, puzzleName);
            }
        }

        public override void MovesIncremented(int moves)
        {
            // The background index is read before the base call and copied onto the fresh Game
            // that replaces _currentGame, so the choice survives the reset.
            var bg = _currentGame.BackgroundIndex;
            base.MovesIncremented(moves);
            _currentGame = new Game();
            _currentGame.BackgroundIndex = bg;
            _moves = moves;
            _firstMoveMade = true;
        }

        /// <summary>
        /// A drag spans several frames. Began inside the toolbar records the start, Moved shifts
        /// every box by the x change since the previous frame, and Ended or Canceled chooses
        /// between snapping back and turning one page. A frame without exactly one touch is skipped
        /// and leaves the drag state as it was.
        /// </summary>
        private void ScrollToolBar()
        {
            if (Input.touchCount != 1) { return; }

            if (!GameHelper.Singleton.Scrolling && Input.touches[0].phase == TouchPhase.Began)
            {
                Vector3 touchPosition = new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, _cameraZ);
                touchPosition = Camera.main.ScreenToWorldPoint(touchPosition);
                if (_toolBarRect.Contains(touchPosition))
                {
                    _originalPosition = _boxes[0].gameObject.transform.position;
                    _previousTouchPosition = touchPosition;
                    GameHelper.Singleton.Scrolling = true;
                    _scrollingDrag = true;
                    _startTime = Time.time;
                }
            }
            else if (_scrollingDrag && Input.touches[0].phase == TouchPhase.Moved)
            {
                // Reads Input.mousePosition, which Unity fills from the single touch, and converts
                // it at the same camera distance as the start point.
                Vector3 dragPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraZ);
                dragPosition = Camera.main.ScreenToWorldPoint(dragPosition);
                float delta = dragPosition.x - _previousTouchPosition.x;
                _previousTouchPosition = dragPosition;
                BoxMove(delta);
            }
            else if (_scrollingDrag)
            {
                if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
                {
                    _scrollingDrag = false;

                    // Total travel of the first box since the drag began; every box moves by the
                    // same amount, so it stands for the whole strip.
                    float delta = _boxes[0].gameObject.transform.position.x - _originalPosition.x;
                    Vector3 dragPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraZ);
                    dragPosition = Camera.main.ScreenToWorldPoint(dragPosition);

                    // Pages run from 0 to TotalToolPages. A right drag on the first page or a left
                    // drag on the last has nowhere to go, so the strip is moved back by exactly
                    // its travel.
                    if ((GameHelper.Singleton.CurrentToolPage == 0 && delta > 0) || (GameHelper.Singleton.CurrentToolPage == GameHelper.Singleton.TotalToolPages && delta < 0))
                    {
                        BoxMoveEnd(_originalPosition.x - _boxes[0].gameObject.transform.position.x);
                    }
                    else if (Math.Abs(delta) > GameHelper.Singleton.CellSpacing * 0.5f)
                    {
                        // A drag longer than half a cell spacing counts as a swipe. It still snaps
                        // back if it is under a tenth of the screen, or if it took more than half
                        // a second and is under 60% of the screen; otherwise the page turns.
                        if (Math.Abs(delta) < GameHelper.Singleton.ScreenWidth * 0.1f || (Time.time - _startTime > 0.5f && Math.Abs(delta) < GameHelper.Singleton.ScreenWidth * 0.6f))
                        {
                            BoxMoveEnd(_originalPosition.x - _boxes[0].gameObject.transform.position.x);
                        }
                        else if (delta > 0)
                        {
                            // Adds the rest of one page width, ScreenWidth minus ToolsSpacing. For
                            // example, with width 10, spacing 0.5 and delta 7, the boxes move 10 -
                            // 7 - 0.5 = 2.5 more, 9.5 in all.
                            BoxMoveEnd(GameHelper.Singleton.ScreenWidth - delta - GameHelper.Singleton.ToolsSpacing);
                            GameHelper.Singleton.CurrentToolPage--;
                        }
                        else
                        {
                            // Mirror of the right swipe: delta -7 gives -(10 - 7 - 0.5) = -2.5, so
                            // the strip ends 9.5 to the left and the page index rises.
                            BoxMoveEnd(-(GameHelper.Singleton.ScreenWidth + delta - GameHelper.Singleton.ToolsSpacing));
                            GameHelper.Singleton.CurrentToolPage++;
                        }
                    }
                    else
                    {
                        // A drag under half a cell spacing is treated as a tap. The boxes go back
                        // without being turned off or losing the selected box, and the scrolling
                        // flag and selected button are cleared here.
                        BoxMoveEnd(_originalPosition.x - _boxes[0].gameObject.transform.position.x, false);
                        GameHelper.Singleton.Scrolling = false;
                        GameHelper.Singleton.SelectedButton = ButtonTypeEnum.None;
                    }

                    ScrollPageDots();
                }
            }
        }

        /// <summary>
        /// The current page's dot is opaque and the others are at half alpha; this relies on
        /// _pageDots holding TotalToolPages + 1 dots.
        /// </summary>
        public void ScrollPageDots()
        {
            for (int i = 0; i <= GameHelper.Singleton.TotalToolPages; i++)
            {
                if(i == GameHelper.Singleton.CurrentToolPage)
                {
                    _pageDots[i].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
                }
                else
                {
                    _pageDots[i].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.5f);
                }
            }
        }

        /// <summary>
        /// Only the chosen box keeps its highlight, and every header button is turned off.
        /// </summary>
        private void OnBoxSelect(BoxTypeEnum type)
        {
            GameHelper.Singleton.SelectedBox = type;

            foreach (GameObject box in _boxes)
            {
                if (box.GetComponent<BoxController>().Type != type)
                {
                    box.gameObject.GetComponent<BoxController>().TurnOff();
                }
            }

            foreach (GameObject button in _buttons)
            {
                 button.GetComponent<ButtonController>().TurnOff();
            }
        }

        private void OnGridCellMouseDown(int row, int column)
        {
            // Row and column are the 0-based pair given in RenderGridTable. The box placed is
            // whatever is selected, which BoxMoveEnd resets to Grid after a page scroll.
            PlaceBox(row, column, GameHelper.Singleton.SelectedBox);
            _firstMoveMade = true;
        }

        private void BoxMove(float x)
        {
            // Every box shifts by the same x, so the strip keeps its spacing during a drag.
            foreach (GameObject box in _boxes)
            {
                box.gameObject.GetComponent<BoxController>().MoveHorizontally(x);
            }
        }

        /// <summary>
        /// Ends a scroll by moving each box x. With reset, each box is also turned off and the
        /// selection falls back to Grid, so a box chosen before a swipe is dropped.
        /// </summary>
        private void BoxMoveEnd(float x, bool reset = true)
        {
            foreach (GameObject box in _boxes)
            {
                if(reset) { box.gameObject.GetComponent<BoxController>().TurnOff(); }
                box.gameObject.GetComponent<BoxController>().Move(new Vector2(x, 0));
            }

            if (reset) { GameHelper.Singleton.SelectedBox = BoxTypeEnum.Grid; }
        }

        public void OnButtonSelect(ButtonTypeEnum type)
        {
            switch (type)
            {
                case ButtonTypeEnum.Move:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Move;
                    break;
                case ButtonTypeEnum.Delete:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Delete;
                    break;
                case ButtonTypeEnum.Test:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Test;
                    // Checks run in order: the table must be valid and not cleared, teleportation
                    // boxes must be absent or exactly two, and magnets, clones and bombs are each
                    // capped at two. The first failing check shows its message; only a puzzle that
                    // passes every check is saved and launched.
                    if (!_gameBoxTable.IsValid() || _gameBoxTable.IsCleared())
                    {
                        MessageBoxController.Show(MessageBoxIds.ThreeBoxesMinError, MsgBoxButtons.OK, MessageBoxOKResponse);
                    }
                    else if (_teleportationBoxes.Count > 0 && _teleportationBoxes.Count != 2)
                    {
                        MessageBoxController.Show(MessageBoxIds.TwoTeleportationBoxesError, MsgBoxButtons.OK, MessageBoxOKResponse);
                    }
                    else if(_gameBoxTable.GetNumberOfBoxTypes(BoxTypeEnum.Magnet) > 2)
                    {
                        MessageBoxController.Show(MessageBoxIds.Max2ofMagnets, MsgBoxButtons.OK, MessageBoxOKResponse);
                    }
                    else if (_gameBoxTable.GetNumberOfBoxTypes(BoxTypeEnum.Clone) > 2)
                    {
                        MessageBoxController.Show(MessageBoxIds.Max2ofClones, MsgBoxButtons.OK, MessageBoxOKResponse);
                    }
                    else if (_gameBoxTable.GetNumberOfBoxTypes(BoxTypeEnum.Bomb) > 2)
                    {
                        MessageBoxController.Show(MessageBoxIds.Max2OfBombs, MsgBoxButtons.OK, MessageBoxOKResponse);
                    }
                    else
                    {
                        // The true flag marks this save as a test save; the switch to the test
                        // scene then goes through the LoadTest delay.
                        SaveGame(_moves, _currentMove, true, _puzzleName);
                        StartCoroutine(LoadTest(_puzzleName));
                    }
                    break;
                case ButtonTypeEnum.Save:
                    // An unnamed puzzle asks for a name first. MessageBoxSaveResponse finishes
                    // the save.
                    if (string.IsNullOrEmpty(_puzzleName))
                    {
                        MessageBoxController.ShowInput(MessageBoxIds.PuzzleNameRequired, "Please enter puzzle name.", MessageBoxSaveResponse);
                    }
                    else
                    {
                        // A named puzzle is saved under its name at once, resets _firstMoveMade
                        // and calls EditButtonClick(false).
                        SaveGame(_moves, _currentMove, false, _puzzleName);
                        _firstMoveMade = false;
                        _mainButtonsController.EditButtonClick(false);
                    }
                    break;
            }
            // Runs for every button type, so the pressed button keeps its state while the other
            // buttons and all boxes are turned off.
            ResetBoxesAndButtons(type);
        }

        /// <summary>
        /// The spinner is shown first, and the test scene is requested only after Constants.Delay.
        /// </summary>
        private IEnumerator LoadTest(string puzzleName)
        {
            SpinnerController.Show();
            yield return new WaitForSeconds(Constants.Delay);
            _mainButtonsController.TestButtonClick(puzzleName);
        }

        /// <summary>
        /// Only buttons whose Type differs from the argument are turned off, while all boxes are
        /// turned off. OnEnableInternal calls it with the default None.
        /// </summary>
        private void ResetBoxesAndButtons(ButtonTypeEnum type = ButtonTypeEnum.None)
        {
            foreach (GameObject button in _buttons)
            {
                if (button.GetComponent<ButtonController>().Type != type)
                {
                    button.GetComponent<ButtonController>().TurnOff();
                }
            }

            foreach (GameObject box in _boxes)
            {
                box.GetComponent<BoxController>().TurnOff();
            }
        }

        /// <summary>
        /// Prompt callback that repeats until it gets a usable name. An empty name, or one whose
        /// puzzle_&lt;name&gt;.xml already exists in PuzzlePath, reopens the prompt with this same
        /// handler. Any answer other than OK just closes the box without saving. On success the
        /// name is kept, so later saves skip the prompt.
        /// </summary>
        private void MessageBoxSaveResponse(MessageBoxIds id, DialogResult btn, string input)
        {
            MessageBoxController.Close();
            if (btn == DialogResult.YES_OK)
            {
                if (string.IsNullOrEmpty(input))
                {
                    MessageBoxController.ShowInput(MessageBoxIds.PuzzleNameCannotBeEmpty, "Name cannot be empty.", MessageBoxSaveResponse);
                }
                else if (System.IO.File.Exists(System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, string.Format("puzzle_{0}.xml", input))))
                {
                    MessageBoxController.ShowInput(MessageBoxIds.PuzzleAlreadyExists, string.Format("Puzzle {0} already exists.", input), MessageBoxSaveResponse);
                }
                else
                {
                    SaveGame(_moves, _currentMove, false, input);
                    _puzzleName = input;
                    _firstMoveMade = false;
                    _mainButtonsController.EditButtonClick(false);
                }
            }
        }

        #region Render methods
        /// <summary>
        /// Lays the tool boxes in one row at toolbar height, each slot one scaled cell plus
        /// ToolsSpacing wide. For example, with left edge -5, CellWidth 1, scaling 0.8 and spacing
        /// 0.5, the first centre is -5 + 0.4 + 0.5 = -4.1 and the next is -2.8. Boxes past the
        /// right edge sit on later pages.
        /// </summary>
        public void RenderToolBoxes()
        {
            float y = GameHelper.Singleton.LeftLowerCorner.y + GameHelper.Singleton.CellWidth / 2 + GameHelper.Singleton.CellSpacing + GameHelper.Singleton.HeightOffset / 2;
            for (int i = 0; i < _boxes.Count; i++)
            {
                float x = GameHelper.Singleton.LeftLowerCorner.x + (GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling) / 2 + GameHelper.Singleton.ToolsSpacing + i * ((GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling) + GameHelper.Singleton.ToolsSpacing);
                Vector2 coordinates = new Vector2(x, y);
                GameObject prefabBox = Instantiate<GameObject>(_boxes[i].gameObject, coordinates, Quaternion.identity);
                prefabBox.name = _boxes[i].name;
                prefabBox.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0);
                prefabBox.transform.SetParent(this.transform);
                BoxController boxController = prefabBox.gameObject.GetComponent(typeof(BoxController)) as BoxController;
                boxController.OnSelect += new BoxController.OnSelectEventHandler(OnBoxSelect);

                // Only the first three tool boxes start enabled; UnlockBoxes enables the others.
                if (i > 2) { prefabBox.GetComponent<BoxController>().Enable(false); }
               
                // The prefab entry is replaced by its scene instance, so later scrolling,
                // selection and unlocking act on the visible boxes.
                _boxes[i] = prefabBox;
            }
        }

        /// <summary>
        /// Builds Rows × Columns cells with row 0 lowest, two cells above the bottom edge plus
        /// spacing and half the header offset, and columns starting at GridStartX. Each row's list
        /// is appended to _gridTable in row order.
        /// </summary>
        public void RenderGridTable()
        {
            for (int row = 0; row < GameHelper.Singleton.Rows; row++)
            {
                List<GameObject> gridRow = new List<GameObject>();
                for (int column = 0; column < GameHelper.Singleton.Columns; column++)
                {
                    float x = GameHelper.Singleton.LeftLowerCorner.x + GameHelper.Singleton.GridStartX + GameHelper.Singleton.CellWidth / 2 + (column * (GameHelper.Singleton.CellWidth));
                    float y = GameHelper.Singleton.LeftLowerCorner.y + GameHelper.Singleton.CellWidth * 2 + (row * (GameHelper.Singleton.CellWidth)) + GameHelper.Singleton.CellSpacing + GameHelper.Singleton.HeightOffset / 2;
                    // Cells sit at z 2, a different depth from the tool boxes created at z 0.
                    Vector3 position = new Vector3(x, y, z: 2f);
                    GameObject prefabBox = Instantiate<GameObject>(_gridBox.gameObject, position, Quaternion.identity);
                    // Names are 1-based, so row 0, column 0 is named "<prefab name> 1x1", while
                    // SetCoordinates gets the 0-based pair.
                    prefabBox.name = string.Format("{0} {1}x{2}", _gridBox.name, (row + 1), (column + 1));
                    prefabBox.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale, GameHelper.Singleton.BoxScale, 0);
                    prefabBox.transform.SetParent(this.transform);

                    BoxController boxController = prefabBox.gameObject.GetComponent(typeof(BoxController)) as BoxController;
                    boxController.SetCoordinates(row, column);
                    boxController.OnMouseDownEnd += new BoxController.OnMouseDownEventHandler(OnGridCellMouseDown);

                    gridRow.Add(prefabBox);
                }
                _gridTable.Add(gridRow);
            }
        }

        /// <summary>
        /// Places the header buttons in a row below the top edge by half a cell, the spacing and
        /// one header offset. They use the same x slots as the tool boxes, so the two rows line up.
        /// </summary>
        public void RenderHeaderButtons()
        {
            float buttonsHeight = GameHelper.Singleton.HeightOffset;
            float y = GameHelper.Singleton.RightUpperCorner.y - GameHelper.Singleton.CellWidth / 2 - GameHelper.Singleton.CellSpacing - buttonsHeight;
            for (int i = 0; i < _buttons.Count; i++)
            {
                float x = GameHelper.Singleton.LeftLowerCorner.x + (GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling) / 2 + GameHelper.Singleton.ToolsSpacing + i * ((GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling) + GameHelper.Singleton.ToolsSpacing);
                Vector2 coordinates = new Vector2(x, y);
                GameObject prefabButton = Instantiate<GameObject>(_buttons[i].gameObject, coordinates, Quaternion.identity);
                prefabButton.name = _buttons[i].name;
                prefabButton.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0);
                prefabButton.GetComponent<ButtonController>().OnSelect += new ButtonController.OnSelectEventHandler(OnButtonSelect);
                prefabButton.transform.SetParent(this.transform);
                _buttons[i] = prefabButton;
            }
        }

        public void RenderPageDots()
        {
            // Dots sit 0.75 cell above the toolbar row's centre and 0.75 cell below the first grid
            // row's centre.
            float y = GameHelper.Singleton.LeftLowerCorner.y + GameHelper.Singleton.CellWidth * 5 / 4 + GameHelper.Singleton.CellSpacing + GameHelper.Singleton.HeightOffset / 2;
            for (int i = 0; i <= GameHelper.Singleton.TotalToolPages; i++)
            {
                // With TotalToolPages 1 the offset is CellWidth × 0.2 × (1 - i), so dot 0 sits 0.2
                // cell left of the screen centre and dot 1 sits at the centre.
                float x = GameHelper.Singleton.LeftLowerCorner.x + GameHelper.Singleton.ScreenWidth*0.5f - GameHelper.Singleton.CellWidth * GameHelper.Singleton.TotalToolPages * 0.2f * (1 - i);
                Vector3 coordinates = new Vector3(x, y, 1);
                GameObject prefabDot = Instantiate<GameObject>(_scrollDot, coordinates, Quaternion.identity);
                prefabDot.transform.SetParent(this.transform);
               
                // Page 0 is current at start, so only the first dot is opaque.
                if(i > 0)
                {
                    prefabDot.GetComponent<SpriteRenderer>().color = new Color(1,1,1,0.5f);
                }
                _pageDots.Add(prefabDot);
            }
        }
        #endregion
    }
}
