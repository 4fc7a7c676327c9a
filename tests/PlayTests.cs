// Playing puzzles through the player: a guest opens each puzzle from the Search list's row (its Play button),
// as a user does. Puzzles are made as users make them: another registered user uploads them through
// Puzzle/Add, their data written with the game's own serializer, one board a move as the game stores them
// (the first the start, each with the hint arrow on the box to move). Boards read bottom row first, rows
// split by '/', one letter a box as `show` prints them; an arrow after a box (< > ^ v) is its hint.
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Entities;
using LitJson;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays uploaded puzzles end to end. Puzzle turns letter boards into a Game, Searching starts
    /// a guest on the Search list with those puzzles uploaded by another user, and Open and Tap
    /// press a row's Play button; the tests then drag boxes and press buttons through Play.Run.
    /// Board turns the last printed board back into the same letter notation with the moves left,
    /// so expected and shown boards compare as strings. The server's view is checked through Stat,
    /// PuzzleStat/GetAttempted and Item/GetUsers: downloads, recorded failures, solves, points
    /// earned and ratings. MessageBoxController.LastMessageId tells Open whether a tutorial was
    /// offered.
    /// </summary>
    public class PlayTests
    {
        /// <summary>
        /// Maps each board letter to its box type. A letter missing here throws when a board is
        /// parsed, and '.' is handled apart as an empty cell.
        /// </summary>
        static readonly Dictionary<char, BoxTypeEnum> Letters = new Dictionary<char, BoxTypeEnum>
        {
            ['G'] = BoxTypeEnum.Green, ['Y'] = BoxTypeEnum.Yellow, ['B'] = BoxTypeEnum.Blue, ['A'] = BoxTypeEnum.Asteroid, ['T'] = BoxTypeEnum.Teleportation,
            ['M'] = BoxTypeEnum.Magnet, ['L'] = BoxTypeEnum.Police, ['D'] = BoxTypeEnum.Drone, ['X'] = BoxTypeEnum.Bomb, ['C'] = BoxTypeEnum.Clone, ['I'] = BoxTypeEnum.Incubator,
        };

        /// <summary>Two moves: BBB pop and the boxes above fall, then GGG and YYY pop.</summary>
        static readonly Game Fall = Puzzle("BBG>BYY/GGY", "GGY>GYY");

        /// <summary>
        /// Each board becomes one GameMove. Row 0 is the first segment before '/', the bottom row,
        /// and every letter or '.' takes the next column. For GC&gt;G, G is at column 0, C at
        /// column 1 and G at column 2.
        /// </summary>
        static Game Puzzle(params string[] boards)
        {
            var game = new Game();
            for (int i = 0; i < boards.Length; i++)
            {
                // Moves count down: with two boards the start is move 2 and the last board is move
                // 1.
                var move = new GameMove { Move = boards.Length - i };
                string[] rows = boards[i].Split('/');
                for (int row = 0; row < rows.Length; row++)
                {
                    int column = -1;
                    foreach (char c in rows[row])
                    {
                        // An arrow takes no column and sets the hint on the box added to GameBoxes
                        // just before it, so ..YvM puts the down arrow on the Y at column 2, and M
                        // lands at column 3.
                        int arrow = "<>^v".IndexOf(c);
                        // Teleporters go into their own list, every other letter becomes a game
                        // box at this row and column, and '.' only advances the column.
                        if (arrow >= 0) move.GameBoxes.Last().MoveArrow = new[] { Arrow.arrow_left, Arrow.arrow_right, Arrow.arrow_up, Arrow.arrow_down }[arrow];
                        else if (++column >= 0 && c != '.')
                            (c == 'T' ? move.TeleportationBoxes : move.GameBoxes).Add(new Box { Type = Letters[c], Row = row, Column = column });
                    }
                }
                game.GameMoves.Add(move);
            }
            return game;
        }

        /// <summary>A new guest on the Search list, with these puzzles (ids from 1) uploaded by another user.</summary>
        static Play Searching(params (string name, Game game)[] puzzles)
        {
            var play = new Play();
            // Waits past loading and logs in as a guest. A newly registered author then uploads
            // the puzzles, each checked for success, so ids follow the order given.
            play.Run("wait 2");
            play.Guest();
            string author = play.Register("ann@mail.org").Token;
            foreach (var (name, game) in puzzles) Assert.Contains("\"Success\":true", play.Api("Puzzle/Add", Play.Form("Name", name, "Data", Play.Save(game)), author));
            // Ends on the Search list, whose rows are the uploaded names.
            play.Run("click MenuButton", "click IntroIcons/Play");
            return play;
        }

        /// <summary>The row's Play button, the row opened first unless it is.</summary>
        static string Tap(Play play, string row) => play.Run((Commands.Find(row).transform.Find("Expanded Panel").gameObject.activeSelf ? new string[0]
            : new[] { "click " + row }).Append("click " + row + "/Expanded Panel/Play").ToArray());

        /// <summary>The row's Play button, declining a tutorial that the game offers.</summary>
        static string Open(Play play, string row)
        {
            string shown = Tap(play, row);
            // After a tutorial offer, No is clicked and the text shown after it is returned;
            // declining opens the puzzle itself. Otherwise the text from the tap is returned.
            return MessageBoxController.LastMessageId == MessageBoxIds.ViewTutorial || MessageBoxController.LastMessageId == MessageBoxIds.ViewTutorialFor ? play.Run("click No") : shown;
        }

        /// <summary>The board `show` printed, bottom row first as the puzzles are written, with the moves left.</summary>
        static string Board(string shown)
        {
            // Takes everything after the last board header, drops trailing line breaks and skips
            // hint lines; the last remaining line holds the moves.
            var lines = shown.Substring(shown.LastIndexOf("board:\n") + 7).TrimEnd('\n').Split('\n').Where(l => !l.StartsWith("hint:")).ToArray();
            // The rows are reversed to put the bottom row first, trailing dots and empty top rows
            // are cut, and the moves are taken from the last line past its first seven characters.
            // An empty board gives :0, and a board filled only on its second row gives /AAA:0.
            return string.Join("/", lines.Take(lines.Length - 1).Reverse().Select(l => l.Trim().TrimEnd('.'))).TrimEnd('/') + ":" + lines.Last().Substring(7);
        }

        /// <summary>The hint arrows shown on the board's boxes.</summary>
        static string[] Arrows() => Engine.Objects.Where(g => g.activeInHierarchy && g.GetComponent<BoxController>() is BoxController box && box.isGameBox)
            .SelectMany(g => g.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("arrow")).Select(t =>
                $"{g.GetComponent<BoxController>().Type} {g.GetComponent<BoxController>().Row + 1}x{g.GetComponent<BoxController>().Column + 1} {t.name}")).ToArray();

        /// <summary>
        /// Reads the puzzle's stats with no token.
        /// </summary>
        static PuzzleStatDetail Stat(Play play, int puzzle) => JsonMapper.ToObject<PuzzleStatDetail>(play.Api("PuzzleStat/Get/" + puzzle));

        /// <summary>
        /// One failed attempt, as GetAttempted lists it.
        /// </summary>
        static string Failed(int puzzle) => "{\"PuzzleId\":" + puzzle + ",\"Solved\":false}";

        const string Rate = "Message: \"Please rate the puzzle.\"";

        [Fact]
        public void FirstPlayOffersTheTutorial_ThenOneForEachNewBox_DeclinedThePuzzleOpensAndCountsADownload()
        {
            using var play = Searching(("Fall", Fall), ("Copy", Puzzle("GC>G")), ("Boom", Puzzle("GGX>Y/..G")));
            // The first Play press of a fresh guest offers the general tutorial.
            string shown = play.Run("click Fall", "click Fall/Expanded Panel/Play");
            Assert.Contains("Message: \"Would you like to view tutorial?\"", shown);
            shown = play.Run("click Yes");
            Assert.Contains("GameTutorial\n", shown);
            // Watching the tutorial opens its own board and counts no download for the puzzle.
            Assert.Equal("RRPR.PP/...P:2", Board(shown));                   // TutorialFiles/01_Container
            Assert.Equal(0, Stat(play, 1).TotalDownloads);

            // Stopping the tutorial, confirming, then pressing the menu's Play button returns to
            // the Search list.
            play.Run("click Stop(Clone)", "click Yes", "click Menu", "click ButtonPanel/Play");
            shown = play.Run("click Copy", "click Copy/Expanded Panel/Play");
            // A puzzle with a box type not met before offers that box's tutorial; declining opens
            // the puzzle and counts one download.
            Assert.Contains("Message: \"Puzzle contains Clone.\nView tutorial for this item?\"", shown);
            shown = play.Run("click No");
            Assert.Contains("GamePlay\n", shown);
            Assert.Equal("GCG:1", Board(shown));
            Assert.Equal(1, Stat(play, 2).TotalDownloads);

            // Offered once: now each opens at once, and counts.
            foreach (var (row, id, downloads, board) in new[] { ("Copy", 2, 2, "GCG:1"), ("Fall", 1, 1, "BBGBYY/GGY:2") })
            {
                play.Run("click Stop(Clone)");
                // Copy's download count rises to 2, and Fall, opened for play for the first time,
                // reaches 1.
                Assert.Equal(board, Board(Tap(play, row)));
                Assert.Equal(downloads, Stat(play, id).TotalDownloads);
            }

            play.Run("click Stop(Clone)");
            // A bomb is still new, so its tutorial is offered; accepting shows a board with a bomb
            // and counts no download.
            Assert.Contains("\"Puzzle contains Bomb.\nView tutorial for this item?\"", play.Run("click Boom", "click Boom/Expanded Panel/Play"));
            shown = play.Run("click Yes");
            Assert.Contains("GameTutorial\n", shown);
            Assert.Contains("X", Board(shown));                                                        // TutorialFiles/07_Bomb
            Assert.Equal(0, Stat(play, 3).TotalDownloads);
        }

        [Fact]
        public void DragsSwapBoxes_RunsOfThreePopAndBoxesFall_EachMoveCounts_BackStepsOne_TheFifthBackFails()
        {
            using var play = Searching(("Fall", Fall));
            string shown = Open(play, "Fall");
            // The moves panel starts at 2, the number of boards in Fall.
            Assert.Contains("GamePlay\n  Moves\n    Panel\n      Count: \"2\"\n      Back: (button)\n", shown);
            Assert.Equal("BBGBYY/GGY:2", Board(shown));
            Assert.Equal("BBGBYY/GGY:2", Board(play.Run("drag 2 1 up", "drag 1 1 left", "click Back")));   // no box rises into a gap or leaves the board; no Back before a move
            // Dragging 1x1 up exchanges the B and the G across the two rows and costs one move
            // without popping anything.
            Assert.Equal("GBGBYY/BGY:1", Board(play.Run("drag 1 1 up")));
            // Back restores the start. Then 1x3 right swaps G and B, making BBB on the bottom row.
            Assert.Equal("GGYGYY:1", Board(play.Run("click Back", "drag 1 3 right")));             // BBB pop, the row above falls
            // Each pass checks that nothing is recorded yet, steps back to the start and repeats
            // the winning first move. The Back above was the first, so the pass for back 5 is the
            // fifth Back, which records a failure and leaves the puzzle unsolved.
            for (int back = 2; back <= 5; back++)
            {
                Assert.Equal("[]", play.Api("PuzzleStat/GetAttempted"));
                Assert.Equal("BBGBYY/GGY:2", Board(play.Run("click Back")));
                if (back < 5) play.Run("drag 1 3 right");
            }
            Assert.Equal("[" + Failed(1) + "]", play.Api("PuzzleStat/GetAttempted"));
            Assert.Equal(0, Stat(play, 1).Solved);
        }

        [Fact]
        public void AsteroidsNeitherMoveNorPop_MagnetsHoldBoxes_PoliceHoverAndRise()
        {
            using var play = Searching(("Rocks", Puzzle("BBG>BGG/AAA")), ("Pull", Puzzle("YY.Y/..YvM")), ("Cops", Puzzle("GGL>G/LL", "...L</LL", "..L^/LL")));
            Assert.Equal("BBGBGG/AAA:1", Board(Open(play, "Rocks")));
            // Dragging an asteroid, or dragging a box into one, changes nothing.
            Assert.Equal("BBGBGG/AAA:1", Board(play.Run("drag 2 1 down", "drag 1 1 up")));
            // Swapping G and B gives BBBGGG, which pops whole, while the asteroids stay on the
            // second row above the empty first row.
            string shown = play.Run("drag 1 3 right");
            Assert.Contains(Rate, shown);
            Assert.Equal("/AAA:0", Board(shown));                                                    // solved with the asteroids left

            play.Run("click Star5");
            Assert.Equal("YY.Y/..YM:1", Board(Open(play, "Pull")));
            // The magnet at 2x4 does not move when dragged.
            Assert.Equal("YY.Y/..YM:1", Board(play.Run("drag 2 4 left")));
            // The Y drops to 1x3 and YYYY pops, while the magnet stays on the second row above an
            // empty cell.
            shown = play.Run("drag 2 3 down");
            Assert.Contains(Rate, shown);
            Assert.Equal("/...M:0", Board(shown));

            play.Run("click Star5");
            // Three boards give three moves.
            Assert.Equal("GGLG/LL:3", Board(Open(play, "Cops")));
            Assert.Equal("GGLG/LL:3", Board(play.Run("drag 1 4 up")));                                  // a box does not rise into a gap
            Assert.Equal("...L/LL:2", Board(play.Run("drag 1 3 right")));                               // police hover over the gap
            // The lower L slides left into 1x3 under the hovering pair.
            Assert.Equal("..L/LL:1", Board(play.Run("drag 1 4 left")));
            shown = play.Run("drag 1 3 up");                                                            // but rise into one
            Assert.Contains(Rate, shown);
            // Moving that L up makes LLL on the second row, which pops and empties the board.
            Assert.Equal(":0", Board(shown));
        }

        [Fact]
        public void ADroneFlyingAwayOrAnIncubatorBreaking_TheGameSaysSo_RecordsAFailure_StartsAgain()
        {
            using var play = Searching(("Drones", Puzzle("DD.D</AAAA")), ("Glass", Puzzle("GGBG/BBGB/II.I<", "GGB^G/BBGB")));
            Assert.Equal("DD.D/AAAA:1", Board(Open(play, "Drones")));                                  // held down by the asteroids
            // Moved to 1x5, with no asteroid above it, the drone flies to the top row, so the
            // printed board has eight rows with the drone in the fifth column.
            string shown = play.Run("drag 1 4 right");
            Assert.Contains("Message: \"Drones cannot fly away. Please try again.\"", shown);
            Assert.Equal("DD/AAAA//////....D:0", Board(shown));
            // The failure is recorded at once, and Yes restores the start.
            Assert.Equal("[" + Failed(1) + "]", play.Api("PuzzleStat/GetAttempted"));
            Assert.Equal("DD.D/AAAA:1", Board(play.Run("click Yes")));
            // Moving the drone left into 1x3 completes DDD under the asteroids and solves the
            // puzzle.
            Assert.Contains(Rate, play.Run("drag 1 4 left"));

            play.Run("click Star5");
            Assert.Equal("GGBG/BBGB/II.I:2", Board(Open(play, "Glass")));
            shown = play.Run("drag 1 3 up");                                                            // two rows pop: the incubators fall two cells
            Assert.Contains("Message: \"You broke incubator. Please try again.\"", shown);
            // Both rows are gone and the incubators sit on the bottom row, with one move left.
            Assert.Equal("II.I:1", Board(shown));
            Assert.Contains(Failed(2), play.Api("PuzzleStat/GetAttempted"));
            Assert.Equal("GGBG/BBGB/II.I:2", Board(play.Run("click Yes")));
            // Moving the incubator left completes III first, so those three pop before the rows
            // beneath them clear.
            Assert.Equal("GGBG/BBGB:1", Board(play.Run("drag 3 4 left")));
            // The same swap then clears both rows and solves the puzzle.
            Assert.Contains(Rate, play.Run("drag 1 3 up"));
        }

        [Fact]
        public void BombsBlowUpABox_ClonesCopyOne_TeleportersSendOneToTheOther()
        {
            using var play = Searching(("Boom", Puzzle("GGX>Y/..G")), ("Copy", Puzzle("GC>G")), ("Warp", Puzzle("GGT..TG<")));
            Assert.Equal("GGXY/..G:1", Board(Open(play, "Boom")));
            Assert.Equal("GGXY/..G:1", Board(play.Run("drag 1 2 right")));                             // no box moves onto a bomb
            string shown = play.Run("drag 1 3 right");                                                 // the bomb and Y go, G falls: GGG
            Assert.Contains(Rate, shown);
            Assert.Equal(":0", Board(shown));

            play.Run("click Star5");
            Assert.Equal("GCG:1", Board(Open(play, "Copy")));
            shown = play.Run("drag 1 2 right");                                                        // the clone becomes a G: GGG
            Assert.Contains(Rate, shown);
            Assert.Equal(":0", Board(shown));

            play.Run("click Star5");
            Assert.Equal("GGT..TG:1", Board(Open(play, "Warp")));
            shown = play.Run("drag 1 7 left", "wait 3");                                               // the warp takes about 2.7 s
            Assert.Contains(Rate, shown);
            // Only the two teleporters are left, so the G sent through them popped with GG.
            Assert.Equal("..T..T:0", Board(shown));
        }

        [Fact]
        public void TheHintButton_OnceThePromoCodeEnablesHints_ShowsTheBoxToMove()
        {
            using var play = Searching(("Fall", Fall));
            // Without hints enabled the puzzle has no Hint button.
            Assert.DoesNotContain("Hint", Open(play, "Fall"));
            // The promo code is entered and confirmed in the Shop, then the menu returns to the
            // Search list.
            play.Run("click Stop(Clone)", "click Menu", "click Shop", "type PromoCode enable hints", "click Submit", "click Yes", "click Menu", "click ButtonPanel/Play");
            string shown = Open(play, "Fall");
            Assert.Contains("  Hint(Clone): <Hint>\n", shown);
            // The button alone shows no arrows; a click reveals the hint stored on the current
            // move.
            Assert.Empty(Arrows());
            play.Run("click Hint(Clone)");
            // Fall's first board has its arrow on the G at column 3, shown from 1 as 1x3. After
            // that move, the second board's arrow on the Y in the same place is shown.
            Assert.Equal(new[] { "Green 1x3 arrow_right" }, Arrows());
            play.Run("drag 1 3 right", "click Hint(Clone)");
            Assert.Equal(new[] { "Yellow 1x3 arrow_right" }, Arrows());
        }

        [Fact]
        public void ASolve_EarnsTheRankInPoints_AsksForARating_ChecksForEarnedBoxes_ASecondSolveEarnsNothing()
        {
            using var play = Searching(("Fall", Fall), ("Copy", Puzzle("GC>G")));
            Open(play, "Fall");
            // The first 1x3 right pops BBB. The second turns GGYGYY into GGG and YYY, solving with
            // both moves.
            string shown = play.Run("drag 1 3 right", "drag 1 3 right");
            Assert.Contains("  Canvas\n    PointsEarned\n      Caption: \"Points earned\"\n      Points: \"5\"\n", shown);
            Assert.Contains(Rate, shown);
            Assert.Equal(":0", Board(shown));
            // Four stars return to the Search list, and no EarnedBoxes panel appears at 5 points.
            shown = play.Run("click Star4");
            Assert.Contains("  Search\n", shown);
            Assert.DoesNotContain("GamePlay", shown);
            Assert.DoesNotContain("EarnedBoxes", shown);
            var stat = Stat(play, 1);
            // The server holds one solve, 5 points earned and a rating of 4.
            Assert.Equal((1, 5m, 4m), (stat.Solved, stat.TotalEarned, stat.Rating));

            // 10 points: the container's.
            Open(play, "Copy");
            play.Run("drag 1 2 right");
            // This solve brings the total to 15, so one box is shown as earned and the server
            // lists the container as acquired through points.
            Assert.Contains("    EarnedBoxes\n      Count: \"1\"\n", play.Run("click Star4"));
            Assert.Equal("container Points", string.Join(",", JsonMapper.ToObject<UserItem[]>(play.Api("Item/GetUsers")).Select(i => i.Name + " " + i.AcquiredVia)));

            // The solved ones, listed by the Solved filter.
            play.Run("click Solved");
            // The solved puzzle is still playable from the Solved filter, starting from its first
            // board.
            shown = Open(play, "Fall");
            Assert.Equal("BBGBYY/GGY:2", Board(shown));
            shown = play.Run("drag 1 3 right", "drag 1 3 right");
            Assert.Contains("Message: \"You have already solved this puzzle.\nNo points earned.\"", shown);
            Assert.DoesNotContain("PointsEarned", shown);
            Assert.Contains("  Search\n", play.Run("click Yes"));
            // Replaying a solved puzzle leaves the earned total at 5.
            Assert.Equal(5m, Stat(play, 1).TotalEarned);
        }

        [Fact]
        public void RunningOutOfMoves_TheGameSaysSo_RecordsAFailure_StartsAgain()
        {
            using var play = Searching(("Fall", Fall));
            Open(play, "Fall");
            // Dragging 1x1 up twice puts the board back as it started but uses both moves.
            string shown = play.Run("drag 1 1 up", "drag 1 1 up");
            Assert.Contains("Message: \"You reached maximum number of moves. Please try again.\"", shown);
            Assert.Equal("BBGBYY/GGY:0", Board(shown));
            Assert.Equal("[" + Failed(1) + "]", play.Api("PuzzleStat/GetAttempted"));
            // Yes restarts the puzzle with both moves.
            Assert.Equal("BBGBYY/GGY:2", Board(play.Run("click Yes")));
            Assert.Contains(Rate, play.Run("drag 1 3 right", "drag 1 3 right"));
            play.Server.Stop(); // a rating that fails leaves the stars to tap again
            // The rating fails with the server down, and the rate message is still shown.
            Assert.Contains(Rate, play.Run("click Star4"));
        }

        [Fact]
        public void LeavingMidGame_AsksFirst_RecordsAFailure_AsksForOneRating()
        {
            using var play = Searching(("Fall", Fall), ("Slide", Fall));
            Open(play, "Fall");
            Assert.Contains("  Intro\n", play.Run("click Menu", "click Home"));                          // no move yet: no question
            play.Run("click MenuButton", "click IntroIcons/Play");
            Open(play, "Fall");
            // Once a move is made, leaving asks first.
            string shown = play.Run("drag 1 1 up", "click Menu", "click Home");
            Assert.Contains("Message: \"Are you sure you want to leave this puzzle?\"", shown);
            shown = play.Run("click No");                                                               // the menu stays open
            Assert.DoesNotContain("Message:", shown);
            Assert.Contains("      Home: (button)\n", shown);
            Assert.Equal("GBGBYY/BGY:1", Board(shown));
            // No keeps the board and its move, and records no failure.
            Assert.Equal("[]", play.Api("PuzzleStat/GetAttempted"));

            shown = play.Run("click Home", "click Yes");
            // Confirming records the failure and asks for a rating.
            Assert.Contains(Rate, shown);
            Assert.Equal("[" + Failed(1) + "]", play.Api("PuzzleStat/GetAttempted"));
            Assert.Contains("  Intro\n", play.Run("click Star2"));
            // Two stars return to the intro, and the server keeps a rating of 2.
            Assert.Equal(2m, Stat(play, 1).Rating);

            // Rated once: leaving again asks no rating, and a solve thanks for it.
            play.Run("click MenuButton", "click IntroIcons/Play");
            Open(play, "Fall");
            // Stop(Clone) asks the same question; after Yes the list returns with no rating
            // request, as the puzzle is already rated.
            shown = play.Run("drag 1 1 up", "click Stop(Clone)", "click Yes");
            Assert.Contains("  Search\n", shown);
            Assert.DoesNotContain("Message:", shown);
            Open(play, "Fall");
            shown = play.Run("drag 1 3 right", "drag 1 3 right");
            // A solve of the rated puzzle thanks the user instead of asking, and still earns its 5
            // points.
            Assert.Contains("Message: \"You already rated this puzzle.\nThank you!!!\"", shown);
            Assert.Contains("    PointsEarned\n      Caption: \"Points earned\"\n      Points: \"5\"\n", shown);
            Assert.Contains("  Search\n", play.Run("click Yes"));

            // Leaving the app mid-game counts as a failure too.
            Open(play, "Slide");
            // Pausing and resuming after a move records a failure for puzzle 2.
            play.Run("drag 1 1 up", "pause", "resume");
            Assert.Contains(Failed(2), play.Api("PuzzleStat/GetAttempted"));
        }
    }
}
