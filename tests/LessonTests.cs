// The Tutorials screen through the player: the first visit's message, the list of lessons with each one's
// descriptions and box, a lesson opened by its row and played by its hint arrows (`show` prints the hinted box
// and its way), each solve opening the next lesson and the list after the last, and wrong moves: sent back,
// out of moves (the lesson starts again), a drone flown off (the next lesson).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LessonTests
    {
        const string List = "\n  Tutorials\n", Lesson = "\nGameTutorial\n";
        static readonly string[] Rows = { "Container", "Incubator", "Asteroid", "Drone", "Police", "Magnet", "Bomb", "Clone", "Teleportation" };

        /// <summary>The first lesson as it opens: its board (top rows empty), its hinted box and the moves left.</summary>
        const string ContainerBoard = "  ...P...\n  RRPR.PP\nhint: P 1 3 right\nmoves: 2\n";


        /// <summary>A new guest on the Tutorials screen, its first visit's message closed.</summary>
        static Play InLessons()
        {
            var play = new Play();
            play.Run("wait 2");
            play.Guest();
            play.Run("click MenuButton", "click IntroIcons/Lessons", "click Yes");
            return play;
        }

        [Fact]
        public void Lessons_FirstVisitTellsToPlayThemAll_ThenListsEachWithItsDescriptionsAndBox()
        {
            using var play = new Play();
            play.Run("wait 2");
            play.Guest();
            string shown = play.Run("click MenuButton", "click IntroIcons/Lessons");
            Assert.Contains("Title: \"Tutorials\"", shown);
            Assert.Contains(Play.Message("Try playing all tutorials or press main menu button to navigate.") + "\n    Yes: (button)\n      Text: \"OK\"\n", shown);
            Assert.True(GameHelper.Singleton.TutorialSceneHasBeenSeen);

            shown = play.Run("click Yes");
            Assert.DoesNotContain("Message:", shown);
            Assert.Equal(Rows, shown.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Name: \"")).Select(l => l[7..^1]));
            foreach (var file in Resources.LoadAll("TutorialFiles", typeof(TextAsset)).Cast<TextAsset>())
            {
                var game = Game.GetGame(file.text);
                // the lesson's box right after its descriptions: the Container row's Red box without the store's Purple
                Assert.Contains($"        {file.name[3..]}: (button)\n          Collapsed Panel\n            Name: \"{file.name[3..]}\"\n"
                    + $"            Description1: \"{game.Description1}\"\n            Description2: \"{game.Description2}\"\n"
                    + $"            {game.TutorialType}(Clone): <{game.TutorialType}>\n", shown);
            }

            // the message once: not on coming back to the list, nor on the next start of the game on this device
            shown = play.Run("click Drone", "click Stop(Clone)");
            Assert.Contains(List, shown);
            Assert.DoesNotContain("Message:", shown);
            var again = new Play(play.DataPath, play.Server);
            shown = again.Run("wait 2", "click MenuButton", "click Guest", "click Yes", "click MenuButton", "click IntroIcons/Lessons");
            Assert.Contains(List, shown);
            Assert.DoesNotContain("Message:", shown);
        }

        [Fact]
        public void Lessons_PlayedByTheirHints_EachSolveOpensTheNext_AndTheLastReturnsToTheList()
        {
            using var play = InLessons();
            string shown = play.Run("click Container");
            Assert.Equal("viewed", PlayerPrefs.GetString("Container")); // the row's tap marks its box type's lesson seen
            Assert.Contains("Title: \"PlayTutorial\"", shown);
            Assert.EndsWith(ContainerBoard, shown);

            // each lesson's boards in turn, as its file holds them: the hinted box dragged its arrow's way
            var hints = new List<string>();
            int solved = 0;
            while (!shown.Contains(List) && hints.Count < 20)
            {
                var hint = Regex.Match(shown, @"\nhint: \w (\d+ \d+ \w+)\n");
                if (hint.Success)
                {
                    hints.Add(hint.Value.Trim());
                    shown = play.Run("drag " + hint.Groups[1].Value, "wait 2"); // a warp takes a while
                    continue;
                }
                Assert.Contains(Play.Message("Success!!! Puzzle is solved!"), shown);
                solved++;
                shown = play.Run("click Yes");
            }
            Assert.Equal(new[] { "P 1 3 right", "P 2 4 right", "G 2 5 left", "G 2 4 left", "Y 2 4 right", "G 2 3 right", "L 1 1 up", "L 2 1 up",
                "G 1 3 up", "G 2 3 left", "X 1 4 left", "G 1 2 right", "G 1 1 up" }.Select(h => "hint: " + h), hints);
            Assert.Equal(9, solved);
            Assert.Contains("Title: \"Tutorials\"", shown);
            Assert.DoesNotContain(Lesson, shown);
            Assert.Equal("[]", play.Api("PuzzleStat/GetAttempted")); // a lesson is not a puzzle's play
        }

        [Fact]
        public void Lesson_WrongMove_IsSentBack_OrFails_AndTheLessonStartsAgain()
        {
            using var play = InLessons();
            // up into an empty cell: the box goes back (with a shake) and no move is spent
            string shown = play.Run("click Container", "drag 1 3 up");
            Assert.EndsWith(ContainerBoard, shown);
            // a drag was made: leaving asks first
            shown = play.Run("click Stop(Clone)");
            Assert.Contains(Play.Message("Are you sure you want to leave this puzzle?"), shown);
            Assert.Contains(List, play.Run("click Yes"));

            // the last move spent without clearing the board: the lesson again from its start
            const string incubator = "  ..I.G..\n  IIG.GG.\nhint: G 2 5 left\nmoves: 1\n";
            Assert.EndsWith(incubator, play.Run("click Incubator"));
            shown = play.Run("drag 1 1 right");
            Assert.Contains(Play.Message("You reached maximum number of moves. Please try again."), shown);
            Assert.EndsWith("  ..I.G..\n  IIG.GG.\nmoves: 0\n", shown);
            Assert.EndsWith(incubator, play.Run("click Yes"));

            // a drone flown off the top: the code opens the next lesson (Police) on any failure but running out of moves
            play.Run("click Stop(Clone)", "click Yes", "click Drone");
            shown = play.Run("drag 1 3 right");
            Assert.Contains(Play.Message("Drones cannot fly away. Please try again."), shown);
            Assert.EndsWith("  .LL....\n  .......\n  L......\nhint: L 1 1 up\nmoves: 2\n", play.Run("click Yes"));
        }
    }
}
