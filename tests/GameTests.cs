// The game screens through the player: the editor, saving, testing, uploading, leaving, playing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Entities;
using LitJson;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays the editor, the test mode and the upload through Run, checking each screen as text;
    /// boards print top row first, one letter per box, with moves left below. User builds each game
    /// the same way: it registers, points the game's data path and stored token at this user before
    /// the start, lets before prepare the server, then starts and logs in. Boards are built with
    /// cell row column commands, counting from 1 at the bottom left, and swapped with drag. Saved
    /// reads a saved puzzle's XML back, so files and uploads can be compared with what was built on
    /// screen.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// A registered user's game on the intro, logged in through the Login screen. Before the start, `before`
        /// may ask the server as this user.
        /// </summary>
        static Play User(Action<Play> before = null)
        {
            // Not started yet, so the data path and token can be set first and the game starts as
            // this user.
            var play = new Play(start: false);
            var user = play.Register("maker@example.com");
            // PERSISTENT_DATA_PATH is a process-wide variable that sends the game's files to this
            // Play's folder.
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", play.DataPath);
            // Stored before before runs, so its Api calls and the starting game both act as this
            // user.
            PlayerPrefs.SetString("Authorization", user.Token);
            before?.Invoke(play);
            play.Start();
            play.LogIn("maker@example.com");
            return play;
        }

        /// <summary>The intro's menu, then its Create icon: the editor with a new puzzle.</summary>
        static string[] OpenEditor = { "click MenuButton", "click IntroIcons/Create" };

        /// <summary>A saved game's last move: its number and its boxes.</summary>
        static string Saved(string xml)
        {
            // Ordered by Move so the last element is the highest move, whatever order the file
            // holds.
            var move = Game.GetGame(xml).GameMoves.OrderBy(m => m.Move).Last();
            // Rows and columns are counted from 0 and printed from 1, so a box at Row 0, Column 2
            // reads 1x3.
            return move.Move + " moves: " + string.Join(", ", move.GameBoxes.Select(b => $"{b.Type} {b.Row + 1}x{b.Column + 1}"));
        }

        /// <summary>10 points from a first solve of another's puzzle: the container item (AcquiredVia.Points).</summary>
        static void EarnContainer(Play play)
        {
            play.Api("Puzzle/Add", Play.Form("Name", "theirs", "Data", Play.PuzzleData));
            // PuzzleId 1 is the puzzle just added, the first on this server; a solve at rank 10
            // gives the 10 points.
            play.Api("PuzzleStat/Add", Play.Form("PuzzleId", "1", "Solved", "true", "Rank", "10"));
        }

        /// <summary>The pro item, from a promo code.</summary>
        static void Pro(Play play)
        {
            // Registers the code on the server, then consumes it as the stored user, which gives
            // the pro item.
            play.Server.AddPromoCode("PRO", "proversion");
            play.Api("PromoCode/Consume", Play.Form("PromoCode", "PRO"));
        }

        [Fact]
        public void EditorPlacesMovesDeletesAndUnlocksBlocks()
        {
            using var play = User(EarnContainer);
            string screen = play.Run(OpenEditor);
            // The drone announces the earned container once, when the editor opens, and the game
            // keeps its name in EarnedBoxes.
            Assert.Contains("\"1 new item earned\"", screen);
            Assert.Equal("Container", GameObject.Find("DroneMessenger(Clone)").GetComponent<DroneMessengerController>()._item.sprite.name); // the earned block's art
            Assert.Contains("  Red\n  Purple\n  Incubator: (locked)\n", screen);
            Assert.Equal("Container", PlayerPrefs.GetString("EarnedBoxes"));

            // Red goes to 1x1 and 1x2, Blue to 1x3 and 2x1; the drag swaps 1x2 with 1x3, Trash
            // removes 2x1, and Plus, Plus, Minus leave 2 moves.
            screen = play.Run("click DroneMessenger(Clone)", "click Red", "cell 1 1", "cell 1 2", "click Blue", "cell 1 3", "cell 2 1",
                "click Move", "drag 1 2 right", "click Trash", "cell 2 1", "click Plus", "click Plus", "click Minus");
            Assert.DoesNotContain("DroneMessenger", screen);
            Assert.Contains("  Move: <Move>\n  Trash: <Trash> (picked)\n", screen);
            // The last printed row is row 1: RR B turned into RBR by the swap, and row 2 is empty
            // again.
            Assert.EndsWith("  .......\n  RBR....\nmoves: 2\n", screen);

            // Swiping left shows the second page of blocks, all locked without the pro item.
            screen = play.Run("swipe left");
            Assert.Contains("  Drone: (locked)\n  Police: (locked)\n  Magnet: (locked)\n  Bomb: (locked)\n  Clone: (locked)\n  Teleportation: (locked)\n", screen);
            Assert.DoesNotContain("Blue", screen);

            // The pro item: every block; nothing newly earned is listed.
            Pro(play);
            // Leaving the editor needs Yes to the unsaved question; the editor is then opened
            // again so its block list is read anew with pro.
            screen = play.Run("click Menu", "click Home", "click Yes", "click MenuButton", "click IntroIcons/Create", "swipe left");
            Assert.Contains("  Drone\n  Police\n  Magnet\n  Bomb\n  Clone\n  Teleportation\n", screen);
            Assert.DoesNotContain("DroneMessenger", screen);
        }

        /// <summary>In the editor: three blue boxes on the bottom row.</summary>
        static readonly string[] ThreeBlue = { "click Blue", "cell 1 1", "cell 1 2", "cell 1 3" };

        [Fact]
        public void SaveAsksForAFreeNameAndWritesThePuzzle()
        {
            using var play = User();
            play.Run(OpenEditor);
            // Save asks for a name, and Yes with the field empty is refused.
            string screen = play.Run(ThreeBlue.Append("click Save").ToArray());
            Assert.Contains("\"Please enter puzzle name.\"", screen);
            screen = play.Run("click Yes");
            Assert.Contains("\"Name cannot be empty.\"", screen);
            screen = play.Run("type InputField mine", "click Yes");
            Assert.Contains("  Edit\n", screen);
            // Saved as puzzle_mine.xml in the user-id folder under DataPath, the single move
            // holding the three boxes.
            string file = Path.Combine(play.DataPath, GameHelper.Singleton.UserId.ToString(), "puzzle_mine.xml");
            Assert.Equal("1 moves: Blue 1x1, Blue 1x2, Blue 1x3", Saved(File.ReadAllText(file)));

            // A new puzzle under an existing name is refused; typing a free name then saves it
            // beside the first.
            screen = play.Run("click Menu", "click Create", "click Green", "cell 1 1", "cell 1 2", "cell 1 3", "click Save", "type InputField mine", "click Yes");
            Assert.Contains("\"Puzzle mine already exists.\"", screen);
            screen = play.Run("type InputField other", "click Yes");
            Assert.Contains("  Edit\n", screen);
            Assert.Equal("1 moves: Green 1x1, Green 1x2, Green 1x3", Saved(File.ReadAllText(Path.Combine(Path.GetDirectoryName(file), "puzzle_other.xml"))));
        }

        [Fact]
        public void TestRefusesABrokenBoardThenAPuzzleSolvedWithNoMove()
        {
            using var play = User(Pro);
            play.Run(OpenEditor);
            // Each step adds to the board left by the one before: its first cell clears the last
            // refusal, as 1x3 makes three blues, then the new boxes break the next rule; the
            // editor (GameCreate) stays each time.
            foreach (var (commands, message) in new[]
            {
                ("click Blue|cell 1 1|cell 1 2", "There should be at least 3 of each\ncontainer or drone."),
                ("cell 1 3|swipe left|click Teleportation|cell 3 5", "There should be 2 teleportation boxes."),
                ("cell 3 7|click Magnet|cell 5 1|cell 5 2|cell 5 3", "There can be maximum of 2 magnets per puzzle."),
                ("click Trash|cell 5 3|click Clone|cell 6 1|cell 6 2|cell 6 3", "There can be maximum of 2 clones per puzzle."),
                ("click Trash|cell 6 3|click Bomb|cell 7 1|cell 7 2|cell 7 3", "There can be maximum of 2 bombs per puzzle."),
            })
            {
                string shown = play.Run(commands.Split('|').Append("click Test").ToArray());
                Assert.Contains("GameCreate\n", shown);
                Assert.Contains("Message: \"" + message + "\"", shown);
                play.Run("click Yes");
            }

            // The three blue boxes pop at the start: solved with no move.
            string screen = play.Run("click Trash", "cell 7 3", "click Test");
            // The three blues match as soon as the test starts, so the puzzle counts as solved
            // with no move and is refused.
            Assert.Contains("GameTest\n", screen);
            Assert.Contains("\"Game must be solved with at least one move.\"", screen);
            // Row 7 prints first: the bombs X, then clones C, magnets M and teleports T at 3x5 and
            // 3x7; the bottom row is already empty.
            Assert.EndsWith("  XX.....\n  CC.....\n  MM.....\n  .......\n  ....T.T\n  .......\n  .......\nmoves: 1\n", screen);
            screen = play.Run("click Yes");
            Assert.Contains("GameCreate\n", screen);
            // Back in the editor the three blues are still on the bottom row: the test did not
            // change the built board.
            Assert.EndsWith("  XX.....\n  CC.....\n  MM.....\n  .......\n  ....T.T\n  .......\n  BBB....\nmoves: 1\n", screen);
        }

        /// <summary>In the editor: a puzzle of two moves, solved by swapping the green at 1x3 with the blue at 1x4.</summary>
        static readonly string[] TwoMoves = { "click Blue", "cell 1 1", "cell 1 2", "cell 1 4", "click Green", "cell 1 3", "cell 1 5", "cell 1 6", "click Plus" };

        [Fact]
        public void TestPlaysThePuzzleToASolve()
        {
            using var play = User();
            play.Run(OpenEditor);
            play.Run(TwoMoves);
            string screen = play.Run("click Test");
            // The test starts with 2 moves left and the Serenity background.
            Assert.Contains("GameTest\n  Moves\n    Panel\n      Count: \"2\"\n      Back: (button)\n  Background_Serenity(Clone): <Serenity>\n", screen);
            // Bottom row BBGBGG: swapping the green at 1x3 with the blue at 1x4 gives BBBGGG,
            // which clears it.
            Assert.EndsWith("  BBGBGG.\nmoves: 2\n", screen);

            // A swap that matches nothing still uses a move, 2 to 1; Back restores both the board
            // and the count.
            screen = play.Run("drag 1 2 right");
            Assert.EndsWith("  BGBBGG.\nmoves: 1\n", screen);
            screen = play.Run("click Back");
            Assert.EndsWith("  BBGBGG.\nmoves: 2\n", screen);

            // Changing the background writes the working copy puzzle_game.xml with BackgroundIndex
            // 1, shown as Moon.
            screen = play.Run("click ChangeBG(Clone)");
            Assert.Contains("  Background_Moon(Clone): <Moon>\n", screen);
            Assert.DoesNotContain("Serenity", screen);
            string saved = Path.Combine(play.DataPath, GameHelper.Singleton.UserId.ToString(), "puzzle_game.xml");
            Assert.Equal(1, Game.GetGame(File.ReadAllText(saved)).BackgroundIndex);

            // The solving swap clears the row; the upload Cloud appears only after the message is
            // answered.
            screen = play.Run("drag 1 3 right");
            Assert.Contains("\"Congratulations!!! Test is complete.\nYou can now upload your puzzle.\"", screen);
            Assert.DoesNotContain("Cloud", screen);
            Assert.EndsWith("  .......\n  .......\nmoves: 1\n", screen);
            screen = play.Run("click Yes");
            Assert.Contains("  Cloud(Clone): <Cloud>\n", screen);
        }

        [Fact]
        public void TestOfASavedPuzzleStepsBackToTheMoveBefore()
        {
            using var play = User();
            play.Run(OpenEditor);
            play.Run(TwoMoves.Concat(new[] { "click Plus", "click Save", "type InputField mine", "click Yes" }).ToArray());
            // Opened as the Edit list's item opens it.
            string screen = play.Run("call MainButtons MainButtonsController.CreateButtonClick mine", "click Test", "drag 1 2 right", "drag 1 3 left");
            // Saved with three moves (two Plus), two swaps that match nothing leave 1; Back undoes
            // only the second, giving BGBBGG from the first swap and 2 moves.
            Assert.EndsWith("  BBGBGG.\nmoves: 1\n", screen);
            screen = play.Run("click Back");
            Assert.EndsWith("  BGBBGG.\nmoves: 2\n", screen);
        }

        /// <summary>From the editor: the two-move puzzle tested, solved, and the test's end answered.</summary>
        static readonly string[] Solved = TwoMoves.Concat(new[] { "click Test", "drag 1 3 right", "click Yes" }).ToArray();

        [Fact]
        public void UploadRefusesBadNamesThenAddsThePuzzle()
        {
            using var play = User(p => p.Api("Puzzle/Add", Play.Form("Name", "Taken", "Data", Play.PuzzleData)));
            play.Run(OpenEditor);
            play.Run(Solved);
            string screen = play.Run("click Cloud(Clone)");
            Assert.Contains("\"Please enter puzzle name.\"", screen);
            // Names are checked in turn: special characters, more than 15 characters (16 here),
            // then a taken name in any case, taken against Taken, which also empties the field.
            screen = play.Run("type InputField my#puzzle", "click Yes");
            Assert.Contains("\"Puzzle name cannot contain any special characters!\"", screen);
            screen = play.Run("type InputField mypuzzlenumber16", "click Yes");
            Assert.Contains("\"Puzzle name can have at most 15 characters\"", screen);
            screen = play.Run("type InputField taken", "click Yes");
            Assert.Contains("\"The name taken is taken, please choose another\"", screen);
            Assert.Contains("InputField: []", screen);

            screen = play.Run("type InputField mypuzzle", "click Yes");
            Assert.Contains("  Edit\n", screen);
            Assert.Contains("\"Puzzle mypuzzle is saved\"", screen);
            var mine = JsonMapper.ToObject<List<Puzzle>>(play.Api("Puzzle/GetAllByUser"));
            // The new puzzle follows Taken, and its data holds the two-move board as built in the
            // editor.
            Assert.Equal(new[] { "Taken", "mypuzzle" }, mine.Select(p => p.Name));
            Assert.Equal("2 moves: Blue 1x1, Blue 1x2, Green 1x3, Blue 1x4, Green 1x5, Green 1x6", Saved(mine[1].Data));
        }

        [Fact]
        public void UploadPastTheFreeSlotsTellsOfThePro()
        {
            // Three puzzles uploaded before the start fill the free slots, so the fourth is
            // refused and the test screen stays.
            using var play = User(p => { foreach (var name in new[] { "one", "two", "three" }) p.Api("Puzzle/Add", Play.Form("Name", name, "Data", Play.PuzzleData)); });
            play.Run(OpenEditor);
            play.Run(Solved);
            string screen = play.Run("click Cloud(Clone)", "type InputField four", "click Yes");
            Assert.Contains("\"You do not have any more slots left.\nGet the Pro Version to go unlimited!\"", screen);
            Assert.Contains("GameTest\n", screen);
            Assert.Equal(3, JsonMapper.ToObject<List<Puzzle>>(play.Api("Puzzle/GetAllByUser")).Count);
        }

        [Fact]
        public void LeavingWithChangesAsksFirst()
        {
            using var play = User();
            play.Run(OpenEditor);
            // The editor: No keeps the puzzle and folds the menu; Yes leaves.
            string screen = play.Run(ThreeBlue.Concat(new[] { "click Menu", "click Home" }).ToArray());
            Assert.Contains("\"Are you sure you want to leave this puzzle without saving?\"", screen);
            screen = play.Run("click No");
            Assert.Contains("GameCreate\n", screen);
            // No also folds the menu: ButtonPanel is gone.
            Assert.DoesNotContain("ButtonPanel", screen);
            Assert.EndsWith("  BBB....\nmoves: 1\n", screen);
            screen = play.Run("click Menu", "click Home", "click Yes");
            Assert.Contains("  Intro\n", screen);
            Assert.DoesNotContain("GameCreate", screen);

            // A saved puzzle unchanged leaves at once; changed, it asks (opened as the Edit list's item opens it).
            play.Run("click MenuButton", "click IntroIcons/Create", "click Blue", "cell 1 1", "cell 1 2", "cell 1 3", "click Save", "type InputField mine", "click Yes");
            // A saved puzzle opened and left unchanged goes straight to Stats; once a box is
            // removed, leaving asks first.
            screen = play.Run("call MainButtons MainButtonsController.CreateButtonClick mine", "click Menu", "click Leaderboard");
            Assert.Contains("  Stats\n", screen);
            screen = play.Run("call MainButtons MainButtonsController.CreateButtonClick mine", "click Trash", "cell 1 3", "click Menu", "click Leaderboard");
            Assert.Contains("\"Are you sure you want to leave this puzzle without saving?\"", screen);
            screen = play.Run("click Yes");
            Assert.Contains("  Stats\n", screen);

            // A test: back to the editor without a question; elsewhere, No stays and Yes leaves.
            screen = play.Run(new[] { "click Menu", "click Create" }.Concat(TwoMoves).Concat(new[] { "click Test", "drag 1 2 right", "click Menu", "click EditPuzzles" }).ToArray());
            Assert.Contains("\"Are you sure you want to leave this puzzle without saving?\"", screen);
            // Stop leads from the test back to the editor with no question, the two-move board as
            // built.
            screen = play.Run("click No", "click Menu", "click Stop(Clone)");
            Assert.Contains("GameCreate\n", screen);
            Assert.EndsWith("  BBGBGG.\nmoves: 2\n", screen);
            screen = play.Run("click Test", "click Menu", "click EditPuzzles");
            Assert.Contains("\"Are you sure you want to leave this puzzle without saving?\"", screen);
            screen = play.Run("click Yes");
            Assert.Contains("  Edit\n", screen);
            Assert.DoesNotContain("GameTest", screen);
        }
    }
}
