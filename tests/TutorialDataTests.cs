// The tutorial files, read with the game's own code: they chain through the store's items in order, and each is a
// legal board that its hint arrows clear, each move applied to BoxTable as GameTutorialController applies it.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Tests.Rules;
using UnityEngine;
using Xunit;
using static Assets.Scripts.BoxTypeEnum;

namespace Tests
{
    public class TutorialDataTests
    {
        static readonly string[] Items = { "Container", "Incubator", "Asteroid", "Drone", "Police", "Magnet", "Bomb", "Clone", "Teleportation" };

        static List<TextAsset> Files() => Resources.LoadAll("TutorialFiles", typeof(TextAsset)).Cast<TextAsset>().ToList();

        [Fact]
        public void Files_AreTheStoreItemsInOrder_EachNamingTheNext()
        {
            var files = Files();
            Assert.Equal(Items.Select((item, i) => $"{i + 1:00}_{item}"), files.Select(f => f.name));

            var chain = new List<string>();
            for (var file = files[0]; file != null && !chain.Contains(file.name);)
            {
                chain.Add(file.name);
                var next = Game.GetGame(file.text).NextTutorialName;
                // LoadGame takes the first file whose name contains the name asked for
                file = string.IsNullOrEmpty(next) ? null : files.First(f => f.name.Contains(next));
            }
            Assert.Equal(files.Select(f => f.name), chain);

            // the list's row name (minus "NN_"), a box type's name as the first-play offer gives it, finds its file
            Assert.All(files, f => Assert.Same(f, files.First(g => g.name.Contains(System.Enum.Parse<BoxTypeEnum>(f.name.Substring(3)).ToString()))));
        }

        [Theory]
        [InlineData("01_Container", Red)]
        [InlineData("02_Incubator", Incubator)]
        [InlineData("03_Asteroid", Asteroid)]
        [InlineData("04_Drone", Drone)]
        [InlineData("05_Police", Police)]
        [InlineData("06_Magnet", Magnet)]
        [InlineData("07_Bomb", Bomb)]
        [InlineData("08_Clone", Clone)]
        [InlineData("09_Teleportation", Teleportation)]
        public void Tutorial_IsALegalBoard_ClearedByFollowingItsHints(string name, BoxTypeEnum type)
        {
            var game = Game.GetGame(Files().Single(f => f.name == name).text);
            Assert.Equal(type, game.TutorialType);
            Assert.True(game.Contains(type));
            Assert.False(string.IsNullOrEmpty(game.Description1) || string.IsNullOrEmpty(game.Description2));
            int moves = game.GameMoves.Max(m => m.Move); // the moves as LoadGameData reads them
            Assert.Equal(Enumerable.Range(1, moves), game.GameMoves.Select(m => m.Move).OrderBy(m => m));
            Assert.All(game.GameMoves, m => Assert.Single(m.GameBoxes, b => b.MoveArrow != Arrow.None));

            var (table, teleports) = Build(game.GameMoves.Single(m => m.Move == moves));
            // what the editor asks of a board before it may be played (GameCreateController, Test)
            Assert.True(table.IsValid() && !table.IsCleared());
            Assert.Contains(teleports.Count, new[] { 0, 2 });
            Assert.All(new[] { Magnet, Clone, Bomb }, t => Assert.InRange(table.GetNumberOfBoxTypes(t), 0, 2));
            // at rest: the pop pass that runs when the lesson opens changes nothing
            Assert.False(table.FillInEmptySpace(teleports));
            Assert.False(table.Pop());

            for (int move = moves; move > 0; move--)
            {
                // after each move the controller reloads the stored board of the moves left: the board the move left
                Assert.True(game.GameMoves.Single(m => m.Move == move).Equals(Snapshot(table, teleports, move)), $"{name}: board before move {move}");
                Apply(table, teleports, game.GetHintBox(move));
                Settle(table, teleports);
                Board.Run(30);
            }
            Assert.True(table.IsCleared(), $"{name}: cleared after {moves} moves");
        }

        /// <summary>LoadGameData's board: the game boxes in the table, the teleporters beside it.</summary>
        static (BoxTable, List<GameObject>) Build(GameMove state)
        {
            Board.Clear();
            var table = new BoxTable(GameHelper.Singleton.Rows, GameHelper.Singleton.Columns);
            foreach (var b in state.GameBoxes) table[b.Row][b.Column] = Board.Place(b.Type, b.Row, b.Column, b.IsCracked != 0);
            var teleports = state.TeleportationBoxes.Select(b => Board.Place(b.Type, b.Row, b.Column)).ToList();
            Engine.EndLoad();
            return (table, teleports);
        }

        /// <summary>GetCurrentGameMove: the board as the game saves it.</summary>
        static GameMove Snapshot(BoxTable table, List<GameObject> teleports, int move)
        {
            var state = new GameMove { Move = move };
            foreach (var box in table.SelectMany(list => list).Where(go => go != null).Select(go => go.GetComponent<BoxController>()))
                state.GameBoxes.Add(new Box { Type = box.Type, Row = box.Row, Column = box.Column, IsCracked = box.isCracked ? 1 : 0 });
            state.TeleportationBoxes.AddRange(teleports.Select(go => go.GetComponent<BoxController>()).Select(b => new Box { Type = b.Type, Row = b.Row, Column = b.Column }));
            return state;
        }

        /// <summary>
        /// GameTutorialController.Play committing a drag of the hinted box one cell its arrow's way (no tutorial has
        /// the reverse warp, a box on a teleporter swapping with a neighbour).
        /// </summary>
        static void Apply(BoxTable table, List<GameObject> teleports, Box hint)
        {
            int row = hint.Row, column = hint.Column;
            int row2 = row + (hint.MoveArrow == Arrow.arrow_up ? 1 : hint.MoveArrow == Arrow.arrow_down ? -1 : 0);
            int column2 = column + (hint.MoveArrow == Arrow.arrow_right ? 1 : hint.MoveArrow == Arrow.arrow_left ? -1 : 0);
            var gh = GameHelper.Singleton;
            var box1 = table[row][column].GetComponent<BoxController>();
            Assert.True(box1.Type == hint.Type && box1.Type != Asteroid && box1.Type != Magnet, "the hinted box can be picked up");
            var go2 = row2 >= 0 && row2 < gh.Rows && column2 >= 0 && column2 < gh.Columns ? table[row2][column2] : null;
            var box2 = go2 == null ? null : go2.GetComponent<BoxController>();

            if (box1.Type == Bomb && box2 != null) // ExplodeBomb
            {
                table[row][column] = table[row2][column2] = null;
                box1.Explode();
                Object.Destroy(go2);
                return;
            }
            Assert.False(box2 != null && (box2.Type == Bomb || box2.Type == Asteroid || box2.Type == Magnet
                || box1.Type == Clone && box2.Type == Clone), "the move is not sent back");
            var entry = teleports.FirstOrDefault(t => t.GetComponent<BoxController>().Row == row2 && t.GetComponent<BoxController>().Column == column2);
            if (entry != null) // the box warps to the other teleporter, whose cell is empty
            {
                var exit = teleports.First(t => t != entry).GetComponent<BoxController>();
                Assert.Null(table[exit.Row][exit.Column]);
                table.Swap(column, row, exit.Column, exit.Row);
                table.Swap(column, row, column2, row2);
                return;
            }
            bool drone = box1.Type == Drone;
            Assert.False(go2 == null && (row2 < 0 || column2 < 0 || row2 >= gh.Rows || column2 >= gh.Columns
                || !drone && row2 == row + 1 && !table.ShouldStickToMagnet(row2, column2, false) && box1.Type != Police
                || drone && row2 == row - 1 && !table.ShouldStickToMagnet(row2, column2, true)), "the move is not sent back");
            table.Swap(column, row, column2, row2);
            // a clone swapped with a box goes, and a box of that type is placed where the clone now stands
            if (box1.Type == Clone && box2 != null) Copy(table, box1, box2.Type);
            else if (box2 != null && box2.Type == Clone) Copy(table, box2, box1.Type);
        }

        static void Copy(BoxTable table, BoxController clone, BoxTypeEnum type)
        {
            Object.Destroy(clone.gameObject);
            table[clone.Row][clone.Column] = Board.Place(type, clone.Row, clone.Column);
        }

        /// <summary>
        /// PopCoroutine: drop, then pop and drop until nothing pops. A drone flying off the top or an incubator
        /// breaking would fail the lesson (GameTutorialController.Play).
        /// </summary>
        static void Settle(BoxTable table, List<GameObject> teleports)
        {
            do table.FillInEmptySpace(teleports); while (table.Pop());
            Assert.False(GameHelper.Singleton.BoxFlewAway);
            Assert.DoesNotContain(table.SelectMany(list => list), go => go != null && go.GetComponent<BoxController>().isBroken);
        }
    }
}
