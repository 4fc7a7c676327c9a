// The start-up, the intro and the menu through the player's scene and commands, and the connection check on
// resume.
using System.Linq;
using Assets.Scripts;
using LitJson;
using Entities;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the game through a Play session. Its Run method takes commands such as click, wait,
    /// pause and resume, and returns the text of the shown scene, which each test searches for
    /// screens and fields. The tests cover the layout measured at start-up, the loading screen
    /// giving way to the intro, the login gate and the menu's screens, the credits toggle, the
    /// stored sound setting, the earned-box badges after a solve by another user, and the
    /// connection check on resume. Server data is made through Play's Api, Register and Server
    /// members, and every Play is disposed through using.
    /// </summary>
    public class IntroTests
    {
        [Fact]
        public void StartUp_LaysOutTheBoard_AndLoadingGivesWayToTheIntro()
        {
            // Built without starting, so that Start(0) and the first Run still catch the Loading
            // screen before any wait.
            using var play = new Play(start: false);
            play.Start(0);
            string shown = play.Run();
            Assert.Contains("\n  Loading\n", shown);
            Assert.DoesNotContain("\n  Intro\n", shown);
            var g = GameHelper.Singleton;
            Assert.True(g.CellWidth > 0 && g.CellSpacing > 0);
            Assert.Equal(g.CellWidth, g.BoxScale, 3); // a blank box is one unit wide
            // The visible width is the x span between the two corners.
            Assert.Equal(g.ScreenWidth, (g.RightUpperCorner - g.LeftLowerCorner).x, 3);
            Assert.True(Screen.width < 0.65f * Screen.height); // a narrow screen: the columns and their gaps fill its width
            // Each column has a gap on both sides, so the width is Columns cell widths plus
            // Columns + 1 gaps; with 7 columns that is 7 widths and 8 gaps.
            Assert.Equal(g.ScreenWidth, g.Columns * g.CellWidth + (g.Columns + 1) * g.CellSpacing, 3);

            // Two seconds of waiting let the loading screen give way to the intro.
            shown = play.Run("wait 2");
            Assert.Contains("\n  Intro\n", shown);
            Assert.DoesNotContain("\n  Loading\n", shown);
        }

        [Fact]
        public void Menu_ShowsTheHologramThenTheIcons_LeadsToTheScreens_AndHome()
        {
            using var play = new Play();
            Assert.Contains("\n  Login\n", play.Run("click MenuButton")); // a stranger is sent to log in first
            // Once the user is logged in as a guest and has confirmed, the same MenuButton opens
            // the hologram and its icons.
            play.Run("click Guest", "click Yes");
            string shown = play.Run("click MenuButton");
            Assert.Contains("\n  Hologram\n", shown);
            Assert.Contains("\n  IntroIcons\n    Play: (button)\n", shown);

            shown = play.Run("click IntroIcons/Play");
            Assert.Contains("\n  Search\n", shown);
            Assert.DoesNotContain("\n  Intro\n", shown);
            Assert.Equal(SceneTypeEnum.Search, GameHelper.Singleton.LoadedScene);

            // Each pair is a menu button and the screen it opens. Play comes last, so the loop
            // ends on the Search screen that Home leaves below.
            foreach (var (button, screen) in new[] { ("EditPuzzles", "Edit"), ("Leaderboard", "Stats"), ("Shop", "Store"), ("Lessons", "Tutorials"), ("Create", "GameCreate"), ("Play", "Search") })
            {
                shown = play.Run("click Menu", "click ButtonPanel/" + button, "click Yes"); // Yes closes a first visit's message
                // GameCreate is matched at the left margin and the other screens are matched
                // indented by two spaces, as the scene text nests them; Edit, for example, is
                // sought as a line of two spaces followed by Edit.
                Assert.Contains("\n" + (screen.StartsWith("Game") ? "" : "  ") + screen + "\n", shown);
                Assert.DoesNotContain("ButtonPanel", shown); // the menu folds away
            }

            shown = play.Run("click Menu", "click Home");
            Assert.Contains("\n  Intro\n", shown);
            Assert.DoesNotContain("\n  Search\n", shown);
            Assert.Equal(SceneTypeEnum.Intro, GameHelper.Singleton.LoadedScene);
        }

        [Fact]
        public void Credits_OpenAndCloseOnTheIntro()
        {
            using var play = new Play();
            // The same button opens and closes the credits, and LoadedScene follows it between
            // Credits and Intro.
            string shown = play.Run("click CreditsButton");
            Assert.Contains("Credits: \"Credits\"", shown);
            Assert.Equal(SceneTypeEnum.Credits, GameHelper.Singleton.LoadedScene);
            shown = play.Run("click CreditsButton");
            Assert.DoesNotContain("Credits: \"Credits\"", shown);
            Assert.Equal(SceneTypeEnum.Intro, GameHelper.Singleton.LoadedScene);
        }

        [Fact]
        public void Sound_SwitchesOffAndOn_AndIsRemembered()
        {
            using var play = new Play();
            play.Guest();
            // Sound is reached from the in-game menu on the Search screen.
            string shown = play.Run("click MenuButton", "click IntroIcons/Play", "click Menu", "click Sound");
            Assert.Contains("Sound: (button) <soundOff>", shown);
            // Muting stores 1 under SoundMute and stops the AudioSource on AudioHelper; unmuting
            // plays it again and stores 0.
            Assert.Equal(1, PlayerPrefs.GetInt("SoundMute"));
            var music = GameObject.Find("AudioHelper").GetComponent<AudioSource>();
            Assert.False(music.isPlaying);
            Assert.Contains("Sound: (button) <soundOn>", play.Run("click Sound"));
            Assert.True(music.isPlaying);
            Assert.Equal(0, PlayerPrefs.GetInt("SoundMute"));
        }

        [Fact]
        public void EarnedBoxes_ShowTheCountOfBoxesThePointsUnlocked()
        {
            using var play = new Play();
            // The author uploads one puzzle and another user records it solved with rank 10;
            // logging in as that user then shows a count of 1 earned box, both on the intro and in
            // the menu.
            string author = play.Register("maker@ship.io").Token;
            play.Api("Puzzle/Add", Play.Form("Name", "First", "Data", Play.PuzzleData), author);
            string player = play.Register("pilot@ship.io").Token;
            int puzzle = JsonMapper.ToObject<Puzzle[]>(play.Api("Puzzle/GetAllByUser", null, author)).Single().Id;
            play.Api("PuzzleStat/Add", Play.Form("PuzzleId", puzzle.ToString(), "Solved", "true", "Rank", "10"), player);

            string shown = play.LogIn("pilot@ship.io");
            Assert.Contains("Notification\n      Text: \"1\"", shown); // the intro's badge
            Assert.Contains("Count: \"1\"", shown); // the menu's
        }

        [Fact]
        public void Resume_ChecksTheConnection_AndAsksForItWhileTheServerIsDown()
        {
            using var play = new Play();
            // The message shown while the connection check fails.
            const string Required = "Message: \"Internet connection is required to play this game.\"";
            Assert.DoesNotContain(Required, play.Run("pause", "resume"));
            play.Server.Stop();
            Assert.Contains(Required, play.Run("pause", "resume"));
            // A new server on the same port brings the connection back. The extra wait gives the
            // check time to pass, and finally stops this server even when the assertion fails.
            var again = new GameServer.Server(Play.Port);
            again.Start();
            try { Assert.DoesNotContain(Required, play.Run("pause", "resume", "wait 1")); }
            finally { again.Stop(); }
            // The flag is read after the server has stopped, so it holds the result of the last
            // check made on resume.
            Assert.True(GameHelper.Singleton.IsConnectionWorking);
        }
    }
}
