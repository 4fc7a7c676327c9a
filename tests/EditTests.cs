// The Edit screen through the player: one's own puzzles, the pending ones the editor keeps on the device
// (puzzle_<name>.xml in the user's folder) above the uploaded ones; a pending one opened from its row in
// the editor, saved back and uploaded under its name; deleting either kind after the question; an
// uploaded one's stats.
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
    /// Tests the Edit screen, which lists the user's pending puzzles, kept as files in the user's
    /// folder, above the uploaded ones kept on the server. Maker prepares both kinds before the
    /// screen opens: uploads go through the Api and pending ones are written as files, and it
    /// returns the folder so the tests can watch files appear and vanish. The tests then drive rows
    /// and buttons through Run, reading the row order with Play.Rows, and check each result both on
    /// screen and on disk or the server through Mine. Puzzle ids follow the upload order from 1,
    /// which the tests use when they name a puzzle by id.
    /// </summary>
    public class EditTests
    {
        /// <summary>
        /// A registered user logged in through the Login screen, with the puzzles uploaded and the pending ones written as the editor writes them; the answer is
        /// the user's folder.
        /// </summary>
        static string Maker(Play play, string[] uploaded, params string[] pending)
        {
            var me = play.Register("me@mail.org");
            // Uploads straight to the server with this user's token, so these count as the user's
            // own puzzles; the first one gets id 1.
            foreach (var name in uploaded) play.Api("Puzzle/Add", Play.Form("Name", name, "Data", Play.PuzzleData), me.Token);
            play.LogIn("me@mail.org");
            // Pending files live in a folder named by the user id under DataPath, where the editor
            // writes them.
            string folder = Path.Combine(play.DataPath, me.UserId.ToString());
            Directory.CreateDirectory(folder);
            // Each file is named puzzle_ plus the puzzle name plus .xml, and the row takes its
            // name from there; puzzle_game.xml is never listed.
            foreach (var name in pending) File.WriteAllText(Path.Combine(folder, "puzzle_" + name + ".xml"), Play.PuzzleData);
            return folder;
        }

        /// <summary>
        /// Waits out the loading clip, then opens Edit from the intro's menu.
        /// </summary>
        static readonly string[] OpenEdit = { "wait 2", "click MenuButton", "click IntroIcons/EditPuzzles" };

        /// <summary>
        /// A row's delete button sits inside that row's Collapsed Panel.
        /// </summary>
        static string Delete(string row) => "click " + row + "/Collapsed Panel/Delete Button";

        /// <summary>
        /// Names of the user's uploaded puzzles in the server's order.
        /// </summary>
        static List<string> Mine(Play play) => JsonMapper.ToObject<List<Puzzle>>(play.Api("Puzzle/GetAllByUser")).Select(p => p.Name).ToList();

        [Fact]
        public void PendingAndUploadedListed_APendingOneOpensInTheEditor_SavesBackAndUploadsUnderItsName()
        {
            using var play = new Play();
            string folder = Maker(play, new[] { "Moon" }, "Draft", "game"); // puzzle_game.xml: the editor's unnamed working copy
            string shown = play.Run(OpenEdit);
            // Pending rows come first, dated Pending instead of a date; an uploaded row shows
            // today's short date and an Expand control.
            Assert.Equal(new[] { "Draft", "Moon" }, Play.Rows(shown));
            Assert.Contains("Name: \"Draft\"|Date: \"Pending\"|Delete Button: (button)|Moon: (button)|Name: \"Moon\"|Date: \"" + System.DateTime.Now.ToShortDateString() +
                "\"|Delete Button: (button)|Expand: <expand>|Title: \"Edit\"", Play.Flat(shown));
            Assert.Contains("Screenshot: <Background_Moon>", play.Run("click Moon")); // an uploaded row opens in place

            // A pending row opens in the editor (title Create) with its one move on the board.
            shown = play.Run("click Draft");
            Assert.Contains("Title: \"Create\"", shown);
            Assert.EndsWith("  GG.G...\nmoves: 1\n", shown);
            shown = play.Run("click Plus", "click Save"); // saved under its name, without asking one
            Assert.Equal(new[] { "Draft", "Moon" }, Play.Rows(shown));
            Assert.DoesNotContain("MSG_PANEL", shown);
            // The Plus added a second move, so the file saved back has 2 as its highest move
            // number.
            Assert.Equal(2, Game.GetGame(File.ReadAllText(Path.Combine(folder, "puzzle_Draft.xml"))).GameMoves.Max(m => m.Move));

            // Testing and solving the draft, then the Cloud upload, use the draft's own name; the
            // draft now sits after Moon as uploaded, and its file is gone.
            shown = play.Run("click Draft", "click Test", "drag 1 4 left", "click Yes", "click Cloud(Clone)");
            Assert.Contains("Message: \"Puzzle Draft is saved\"", Play.Flat(shown));
            Assert.Equal(new[] { "Moon", "Draft" }, Play.Rows(shown));
            Assert.Equal(new[] { "Moon", "Draft" }, Mine(play));
            Assert.False(File.Exists(Path.Combine(folder, "puzzle_Draft.xml")));
        }

        [Fact]
        public void Delete_AsksFirst_ThenRemovesThePendingFileOrThePuzzleOnTheServer_OrTellsWhyNot()
        {
            using var play = new Play();
            string draft = Path.Combine(Maker(play, new[] { "Moon", "Sun" }, "Draft"), "puzzle_Draft.xml");
            play.Run(OpenEdit);
            play.Api("Puzzle/Delete", Play.Form("PuzzleId", "1")); // from another device
            // The delete asks first; after Yes the server answers that id 1 is gone, and Moon
            // stays in the list until the screen is loaded again.
            string shown = play.Run(Delete("Moon"));
            Assert.Contains("Message: \"Are you sure you want to delete this puzzle?\"", shown);
            shown = play.Run("click Yes");
            Assert.Contains("Message: \"No such puzzle\"", shown);
            Assert.Equal(new[] { "Draft", "Moon", "Sun" }, Play.Rows(shown));

            // Leaving through Leaderboard and coming back loads the list again, so Moon is gone;
            // No on the question keeps the draft and its file.
            shown = play.Run("click Yes", "click Menu", "click Leaderboard", "click Menu", "click EditPuzzles", Delete("Draft"), "click No");
            Assert.Equal(new[] { "Draft", "Sun" }, Play.Rows(shown));
            Assert.True(File.Exists(draft));
            // Deleting a pending row removes only its file and shows no message.
            shown = play.Run(Delete("Draft"), "click Yes");
            Assert.Equal(new[] { "Sun" }, Play.Rows(shown));
            Assert.DoesNotContain("MSG_PANEL", shown);
            Assert.False(File.Exists(draft));

            // Deleting the last uploaded puzzle leaves no rows and shows the placeholder text.
            shown = play.Run(Delete("Sun"), "click Yes");
            Assert.Contains("Message: \"Puzzle Sun is deleted\"", shown);
            Assert.Empty(Play.Rows(shown));
            Assert.Contains("No puzzles yet", shown);
            Assert.Empty(Mine(play));
        }

        [Fact]
        public void Stats_ShowTheUploadedPuzzlesFigures_FetchedAgainEachTime()
        {
            using var play = new Play();
            Maker(play, new[] { "Moon" });
            // Two other users give Moon its figures: a download, ann's solve at rank 5 rated 4,
            // and bob's unsolved try.
            string ann = play.Register("ann@mail.org").Token, bob = play.Register("bob@mail.org").Token;
            play.Api("Puzzle/AddDownloadCount", Play.Form("PuzzleId", "1"), ann);
            play.Api("PuzzleStat/Add", Play.Form("PuzzleId", "1", "Solved", "true", "Rank", "5"), ann);
            play.Api("PuzzleRate/Add", Play.Form("PuzzleId", "1", "Rate", "4"), ann);
            play.Api("PuzzleStat/Add", Play.Form("PuzzleId", "1", "Solved", "false", "Rank", "5"), bob);

            string shown = Play.Flat(play.Run(OpenEdit.Concat(new[] { "click Moon", "click Stats" }).ToArray()));
            // Points 5 come from ann's solve at rank 5; bob's unsolved try adds none.
            Assert.Contains("Points: \"5\"|Difficulty: \"6.7\"|Solved: \"1\"|Rating: \"4\"|Downloads: \"1\"|Rank: \"7.4\"|Stats: (button)|Text: \"Screenshot\"", shown);
            Assert.DoesNotContain("Screenshot:", shown);
            // The fill is the rank over ten: 7.4 gives 0.74.
            Assert.Equal(0.74f, Commands.Find("Stats Panel/RankDisplay/FillColor").GetComponent<Image>().fillAmount);

            // A second Stats click turns back to the screenshot.
            shown = Play.Flat(play.Run("click Stats"));
            Assert.Contains("Screenshot: <Background_Moon>", shown);
            Assert.DoesNotContain("Points", shown);
            // Bob's solve, added after the first look, appears at the next click, so the figures
            // are fetched each time, not kept; Points go from 5 to 10.
            play.Api("PuzzleStat/Add", Play.Form("PuzzleId", "1", "Solved", "true", "Rank", "5"), bob);
            shown = Play.Flat(play.Run("click Stats"));
            Assert.Contains("Points: \"10\"|Difficulty: \"3.3\"|Solved: \"2\"|Rating: \"4\"|Downloads: \"1\"|Rank: \"5.6\"|", shown);
            Assert.Equal(0.56f, Commands.Find("Stats Panel/RankDisplay/FillColor").GetComponent<Image>().fillAmount);
        }
    }
}
