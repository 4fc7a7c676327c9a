// The list screens through the player: the puzzle search (its rows, term, sort, solved filter, next
// page, pull to refresh, the empty row), sharing a puzzle, the leaderboard with the level panel, and the
// Edit, Store and Tutorials lists opening from the menu. Puzzles are made as users make them: another
// registered user uploads them through Puzzle/Add, their data written with the game's own serializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Entities;
using LitJson;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Exercises the list screens. A user is logged in through the Login screen, server data is
    /// built through Play.Api by other registered users, and the tests then drive clicks, typing,
    /// scrolls and pulls. Each test compares the row names that Play.Rows reads from the scene
    /// text. Puzzle ids follow the upload order from 1, so the search test addresses Level 05 as id
    /// 5 and the leaderboard test uses its three puzzles as 1 to 3. Row figures, fill amounts and
    /// row colours are read from the live objects through Commands.Find. On the leaderboard, a
    /// user's points are the sum of the ranks given to PuzzleStat/Add.
    /// </summary>
    public class ListTests
    {
        /// <summary>
        /// The game started and a user logged in through the Login screen, as a guest or with email.
        /// </summary>
        static Play LoggedIn(out AuthenticationResponse me, bool guest = false)
        {
            var play = new Play();
            if (guest) play.Guest();
            else { play.Register("me@mail.org"); play.LogIn("me@mail.org"); }
            var g = GameHelper.Singleton;
            // The token comes from the Authorization preference the login saved, and the name and
            // id come from GameHelper, so the response describes the logged-in user; UserId.Value
            // needs the id to be set by then.
            me = new AuthenticationResponse(PlayerPrefs.GetString("Authorization"), null, g.UserName, g.UserId.Value);
            return play;
        }

        /// <summary>
        /// Form takes alternating field names and values, and the JSON reply is mapped to a
        /// Response.
        /// </summary>
        static Response Post(Play play, string path, string token, params string[] form) =>
            JsonMapper.ToObject<Response>(play.Api(path, Play.Form(form), token));

        /// <summary>
        /// Every upload must report Success, so a refused upload fails the test at once.
        /// </summary>
        static void Upload(Play play, string token, string name) => Assert.True(Post(play, "Puzzle/Add", token, "Name", name, "Data", Play.PuzzleData).Success);

        [Fact]
        public void Search_ShowsPuzzles_ByTermSortAndSolved_NextPageOnScroll_RefreshOnPull()
        {
            using var play = LoggedIn(out var me);
            var ann = play.Register("ann@mail.org");
            // The author consumes a promo code before the 27 uploads below, each of which must
            // succeed.
            play.Server.AddPromoCode("PRO", "proversion");
            Post(play, "PromoCode/Consume", ann.Token, "PromoCode", "PRO");
            // Uploads get ids in order: Level 01 to Level 26 are ids 1 to 26 and Moon Walk is 27,
            // so id 5 is Level 05 and id 2 is Level 02.
            for (int i = 1; i <= 26; i++) Upload(play, ann.Token, $"Level {i:00}");
            Upload(play, ann.Token, "Moon Walk");
            // Two downloads and a rating of 4 for Level 05, and this user's solve of Level 02 with
            // rank 5, give the figures and the Solved filter results checked below.
            Post(play, "Puzzle/AddDownloadCount", me.Token, "PuzzleId", "5");
            Post(play, "Puzzle/AddDownloadCount", me.Token, "PuzzleId", "5");
            Post(play, "PuzzleRate/Add", me.Token, "PuzzleId", "5", "Rate", "4");
            Post(play, "PuzzleStat/Add", me.Token, "PuzzleId", "2", "Solved", "true", "Rank", "5");

            // Newest first, 25 a page, without the puzzle this user solved; each row with its figures.
            string shown = play.Run("wait 2", "click MenuButton", "click IntroIcons/Play");
            // Names(27) yields 27 names, Moon Walk followed by Level 26 down to Level 01. Without
            // Level 02 there are 26, so the first page of 25 stops at Level 03 and Level 01 waits
            // for the next page.
            Assert.Equal(Names(27).Where(n => n != "Level 02").Take(25), Play.Rows(shown));
            Assert.Contains("Level 05: (button)|Name: \"Level 05\"|UserName: \"ann\"|Dwnld Txt: \"2\"|Dfclt Txt: \"10\"|Star Txt: \"4\"|Rank: \"9\"|", Play.Flat(shown));
            // The rank of 9 shown on the row fills its bar to 0.9.
            Assert.Equal(0.9f, Commands.Find("Level 05/Collapsed Panel/Rank/FillColor").GetComponent<Image>().fillAmount);

            Assert.Equal("Level 01", Play.Rows(play.Run("scroll")).Last());                    // the next page
            // Sorting by Downloads puts Level 05 first, as the only puzzle with downloads.
            Assert.Equal("Level 05", Play.Rows(play.Run("type Label Downloads", "click Go Button")).First());
            // One more page under this sort brings in all 26 unsolved puzzles.
            Assert.Equal(26, Play.Rows(play.Run("scroll")).Count);
            // The lower-case term moon still finds Moon Walk.
            Assert.Equal(new[] { "Moon Walk" }, Play.Rows(play.Run("type InputField moon", "click Go Button")));
            Upload(play, ann.Token, "Moon Dust");
            // A pull reloads the list with the same term, so the new upload appears, newest first.
            Assert.Equal(new[] { "Moon Dust", "Moon Walk" }, Play.Rows(play.Run("pull")));
            // Clearing the term and switching on the Solved filter lists only the puzzle this user
            // solved.
            Assert.Equal(new[] { "Level 02" }, Play.Rows(play.Run("type InputField", "click Solved")));
            shown = play.Run("type InputField Sun", "click Go Button");
            // A term that matches nothing leaves no rows and shows a message instead.
            Assert.Empty(Play.Rows(shown));
            Assert.Contains("No puzzles found", shown);
        }

        [Fact]
        public void Share_OpensMessage_WithPuzzleNameAuthorAndAddresses()
        {
            using var play = LoggedIn(out _);
            Upload(play, play.Register("ann@mail.org").Token, "Moon Walk");
            // The opened address is written to the console, so output is captured while the share
            // runs; finally restores the console even when Run throws.
            var console = Console.Out;
            var opened = new StringWriter();
            Console.SetOut(opened);
            string shown;
            try { shown = play.Run("wait 2", "click MenuButton", "click IntroIcons/Play", "click Moon Walk", "click Share"); }
            finally { Console.SetOut(console); }

            // In the screenshot, 7 columns of 60 plus 8 gaps of 10 fill the 500 width. The fourth
            // column's centre is then -250 + 10 + 3 × 70 + 30 = 0, and the bottom row's centre is
            // -240 + 30 = -210, which is where Green 1x4 sits.
            Assert.Contains("Screenshot: <Background_Moon>", shown); // the row opened
            // The captured text must be exactly one percent-encoded sms: address followed by the
            // platform newline, so nothing else may be written while the console is captured.
            Assert.Equal("open: sms:?body=Try%20solving%20this%20challenging%20puzzle.%20Search%20for%20%22Moon%20Walk%22%20by%20ann%20in%0ARIDDLE%20OF%20PANDORA%0A" +
                "iOS%3A%20share.example%2Fios%0AAndroid%3A%20share.example%2Fandroid" + Environment.NewLine, opened.ToString());
            // The screenshot, 500 by 480, holds 8 rows of 60 from its bottom, and 7 columns with the 10 left over between and beside them.
            Assert.Equal(new Vector3(0, -210, 0), GameObject.Find("Green 1x4").transform.localPosition);
        }

        /// <summary>
        /// Records a solve; on the leaderboard, the rank is what the solve adds to the user's
        /// points.
        /// </summary>
        static void Solve(Play play, string token, int puzzle, int rank) =>
            Post(play, "PuzzleStat/Add", token, "PuzzleId", puzzle.ToString(), "Solved", "true", "Rank", rank.ToString());

        [Fact]
        public void Leaderboard_RanksUsers_MarksOwnRow_ShowsLevel_RefreshesOnPull()
        {
            using var play = LoggedIn(out var me);
            var ann = play.Register("ann@mail.org");
            var bob = play.Register("bob@mail.org");
            // The three puzzles get ids 1 to 3. Their author solves none and is listed with 0
            // points.
            foreach (var name in new[] { "Level 01", "Level 02", "Level 03" }) Upload(play, ann.Token, name);
            // The other player earns 10 + 10 = 20 and this user earns 10 + 5 = 15, so this user
            // ranks second.
            Solve(play, bob.Token, 1, 10);
            Solve(play, bob.Token, 2, 10);
            Solve(play, me.Token, 1, 10);
            Solve(play, me.Token, 2, 5);

            string shown = Play.Flat(play.Run("wait 2", "click MenuButton", "click IntroIcons/Leaderboard"));
            // Level 1 spans 20 points, so 15 of 20 fills the progress bar to 0.75.
            Assert.Contains("LvlCurrent: \"1\"|LvlNext: \"2\"|Points: \"15 of 20\"|", shown);
            Assert.Contains("Name: \"1\"|User: \"bob\"|Points: \"20\"|Name: \"2\"|User: \"me\"|Points: \"15\"|Name: \"3\"|User: \"ann\"|Points: \"0\"|", shown);
            Assert.Equal(0.75f, Commands.Find("Level(Clone)/Panel/ProgressBar").GetComponent<Image>().fillAmount);
            // Only this user's row, at rank 2, is tinted rather than white.
            Assert.Equal(new[] { false, true, false }, new[] { "1", "2", "3" }.Select(rank => Commands.Find("Content/" + rank + "/Collapsed Panel").GetComponent<Image>().color != Color.white));

            // The third solve brings this user to 25, past the 20 of level 1. Level 2 starts with
            // 5 of 30, a fill of about 0.1667, and this user moves to rank 1.
            Solve(play, me.Token, 3, 10);
            shown = Play.Flat(play.Run("pull"));
            Assert.Contains("LvlCurrent: \"2\"|LvlNext: \"3\"|Points: \"5 of 30\"|", shown);
            Assert.Contains("Name: \"1\"|User: \"me\"|Points: \"25\"|Name: \"2\"|User: \"bob\"|", shown);
            // Turning the separators back into line breaks lets Play.Rows read the three rank
            // names.
            Assert.Equal(new[] { "1", "2", "3" }, Play.Rows(shown.Replace("|", "\n")));
            Assert.Equal(5f / 30, Commands.Find("Level(Clone)/Panel/ProgressBar").GetComponent<Image>().fillAmount, 4);
            Assert.NotEqual(Color.white, Commands.Find("Content/1/Collapsed Panel").GetComponent<Image>().color);
        }

        [Fact]
        public void EditStoreAndTutorials_OpenFromTheMenu_WithTheirRows()
        {
            using var play = LoggedIn(out var me, guest: true);
            Upload(play, me.Token, "My Moon");
            string folder = Path.Combine(Resources.Folder, "TutorialFiles");
            // The expected lessons come from the tutorial files: each name without its extension,
            // excluding Secondary ones, in ordinal order, with the first three characters cut, so
            // 01_Container becomes Container. A missing folder gives an empty list.
            var lessons = (Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0]).Select(Path.GetFileNameWithoutExtension)
                .Where(n => !n.Contains("Secondary")).OrderBy(n => n, StringComparer.Ordinal).Select(n => n.Substring(3)).ToList();

            // The draft file sits in a folder named by the user id under DataPath.
            Directory.CreateDirectory(Path.Combine(play.DataPath, me.UserId.ToString()));
            File.WriteAllText(Path.Combine(play.DataPath, me.UserId.ToString(), "puzzle_Draft.xml"), Play.PuzzleData); // as the editor keeps one not yet uploaded

            string shown = play.Run("wait 2", "click MenuButton", "click IntroIcons/EditPuzzles");
            // The draft, not yet uploaded, shows Pending, while the uploaded puzzle shows today's
            // date in the short format.
            Assert.Equal(new[] { "Draft", "My Moon" }, Play.Rows(shown));
            Assert.Contains("Date: \"Pending\"", shown);
            Assert.Contains("Date: \"" + DateTime.Now.ToShortDateString() + "\"", shown);

            shown = play.Run("click Menu", "click Shop");
            // The store lists Pro Version first, then one row per lesson, with Container shown as
            // Containers (2).
            Assert.Equal(new[] { "Pro Version (Unlock all)" }.Concat(lessons.Select(n => n == "Container" ? "Containers (2)" : n)), Play.Rows(shown));
            Assert.Contains("Price: \"$3.99\"", shown);
            Assert.Contains("Restore purchases", shown); // a guest's
            Assert.Contains("Submit: (button)", shown);

            shown = play.Run("click Menu", "click Lessons");
            // Tutorials lists the same lesson names in the same order.
            Assert.Equal(lessons, Play.Rows(shown));
            Assert.Contains("Try playing all tutorials or press main menu button to navigate.", shown);
        }

        /// <summary>Puzzle names newest first: Moon Walk, then Level 26 down to Level 01.</summary>
        static IEnumerable<string> Names(int count) => new[] { "Moon Walk" }.Concat(Enumerable.Range(1, count - 1).Reverse().Select(i => $"Level {i:00}"));
    }
}
