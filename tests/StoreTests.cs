// The store through the player: its rows with prices and the owned marks from Item/GetUsers, buying (unpaid
// by default, paid when a test approves; the Containers row's two boxes), restoring purchases (a guest's row),
// promo codes; and the board's screenshot. Users log in through the Login screen.
using System;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Entities;
using LitJson;
using Player;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        /// <summary>
        /// The Pro row's display name, used both as a row and as a click target.
        /// </summary>
        const string Pro = "Pro Version (Unlock all)";
        /// <summary>
        /// The store's rows in display order; the first test compares this list with the Name lines
        /// shown.
        /// </summary>
        static readonly string[] Rows = { Pro, "Containers (2)", "Incubator", "Asteroid", "Drone", "Police", "Magnet", "Bomb", "Clone", "Teleportation" };

        /// <summary>A new guest, in the store.</summary>
        static Play InStore(Action<Play> before = null)
        {
            var play = new Play();
            play.Run("wait 2");
            play.Guest();
            // before runs once the guest exists but before the store opens. Items granted there
            // are already on the server when the store first shows.
            before?.Invoke(play);
            play.Run("click MenuButton", "click IntroIcons/Shop");
            return play;
        }

        /// <summary>Whether each row's box shows its owned mark (the box's "Canvas", which the store activates).</summary>
        static bool[] Owned(params string[] rows) => rows.Select(row => Commands.Find("Content/" + row + "/Collapsed Panel").transform
            .Cast<Transform>().Select(box => box.Find("Canvas")).First(canvas => canvas != null).gameObject.activeSelf).ToArray();

        /// <summary>The item names the server holds for the game's user.</summary>
        static string[] Held(Play play) => JsonMapper.ToObject<UserItem[]>(play.Api("Item/GetUsers")).Select(i => i.Name).OrderBy(n => n).ToArray();


        /// <summary>
        /// Grants items by creating a promo code named after them, for example "GIFTbomb", and
        /// consuming it over HTTP as the game's user. The items are held at once, without using the
        /// store screen.
        /// </summary>
        static void Grant(Play play, params string[] items)
        {
            string code = "GIFT" + string.Join("", items);
            play.Server.AddPromoCode(code, items);
            Assert.Contains("\"Success\":true", play.Api("PromoCode/Consume", Play.Form("PromoCode", code)));
        }

        [Fact]
        public void Store_ShowsRowsAndOwned_BuysOnlyWhenPaid_RecordsThePurchase_ProMarksAll()
        {
            using var play = InStore(p => Grant(p, "bomb"));
            string shown = play.Run();
            // Row lines read like Name: "Drone". l[7..^1] drops the seven-character Name: " prefix
            // and the closing quote.
            Assert.Equal(Rows, shown.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Name: \"")).Select(l => l[7..^1]));
            Assert.Contains("RestorePurchases: (button)", shown);                  // a guest's
            // The price is matched together with the name line above it at the rendered indent,
            // which ties each price to its row.
            Assert.Contains("Name: \"" + Pro + "\"\n            Price: \"$3.99\"", shown);
            Assert.Contains("Name: \"Drone\"\n            Price: \"$0.99\"", shown);
            // Only Bomb, granted before the store opened, shows as owned.
            Assert.Equal(new[] { false, false, true }, Owned(Pro, "Drone", "Bomb"));

            // Without an approval the billing answers unpaid. No message appears, no mark is shown
            // and the server records nothing.
            shown = play.Run("click Drone");                      // the billing answers unpaid
            Assert.DoesNotContain("Message:", shown);
            Assert.Equal(new[] { false }, Owned("Drone"));
            Assert.Equal(new[] { "bomb" }, Held(play));

            // The approval covers only the next purchase, so the Pro purchase below needs its own.
            UnityPurchasing.ApproveNextPurchase();
            shown = play.Run("click Drone");
            Assert.Contains(Play.Message("Thank you! drone is yours"), shown);
            Assert.Equal(new[] { false, true }, Owned(Pro, "Drone"));
            Assert.Equal(new[] { "bomb", "drone" }, Held(play));

            UnityPurchasing.ApproveNextPurchase();
            // The first Yes dismisses the drone's message. Pro is then bought and its message
            // dismissed.
            shown = play.Run("click Yes", "click " + Pro, "click Yes");
            Assert.Contains("Pro(Clone): <Pro>\n              Canvas\n                Owned: \"Owned\"", shown);
            // After Pro, every row shows as owned, although the server holds only proversion
            // besides the two earlier items.
            Assert.All(Owned(Rows), Assert.True);
            Assert.Equal(new[] { "bomb", "drone", "proversion" }, Held(play));
        }

        [Fact]
        public void ContainersRow_BoughtAsContainer_MarksItsRedAndPurpleBoxes_AlsoOnTheNextVisit()
        {
            using var play = InStore();
            // The purple box sits inside the Containers row's Red box, and its mark is checked
            // separately from the row's own.
            Func<bool> purple = () => Commands.Find("Containers (2)/Collapsed Panel/Red(Clone)/Purple").transform.Find("Canvas").gameObject.activeSelf;
            Assert.Equal((false, false), (Owned("Containers (2)")[0], purple()));

            UnityPurchasing.ApproveNextPurchase();
            Assert.Contains(Play.Message("Thank you! container is yours"), play.Run("click Containers (2)"));
            Assert.Equal((true, true), (Owned("Containers (2)")[0], purple()));
            Assert.Equal(new[] { "container" }, Held(play));

            var before = Commands.Find("Containers (2)");
            play.Run("click Yes", "click Menu", "click Home", "click MenuButton", "click IntroIcons/Shop");
            // A different object after going home and back proves the store was built anew, so the
            // marks below come from a fresh read.
            Assert.NotSame(before, Commands.Find("Containers (2)"));
            Assert.Equal((true, true, false), (Owned("Containers (2)")[0], purple(), Owned("Incubator")[0]));
        }

        [Fact]
        public void Restore_FetchesTheItemsAgainOnIPhone_ElsewhereOnlyLogs()
        {
            using var play = InStore();
            // The grant exists only on the server, so nothing shows as owned until a restore
            // fetches the items again.
            Grant(play, "magnet");                                 // as a purchase made on another device
            var console = Console.Out;
            var log = new StringWriter();
            // Capturing Console output with Debug enabled lets the test read the restore's log
            // line. The finally block puts both back, so later tests keep the old writer and quiet
            // logging.
            Console.SetOut(log);
            UnityEngine.Debug.enabled = true;
            try { play.Run("click RestorePurchases"); }
            finally { Console.SetOut(console); UnityEngine.Debug.enabled = false; }
            // On the default Android platform, restoring only logs, and the Magnet mark stays off.
            Assert.Contains("log: RestorePurchases FAIL. Not supported on this platform. Current = Android", log.ToString());
            Assert.Equal(new[] { false }, Owned("Magnet"));

            // On IPhonePlayer, restoring fetches the user's items again, which marks Magnet but
            // not Bomb.
            Application.platform = RuntimePlatform.IPhonePlayer;
            play.Run("click RestorePurchases");
            Assert.Equal(new[] { true, false }, Owned("Magnet", "Bomb"));
        }

        [Fact]
        public void Store_ForARegisteredUser_HasNoRestoreRow()
        {
            using var play = new Play();
            Assert.True(play.Register("pilot@ship.io").Success);
            play.LogIn("pilot@ship.io");
            string shown = play.Run("click MenuButton", "click IntroIcons/Shop");
            Assert.Contains("Name: \"" + Pro + "\"", shown);
            // A registered user still gets the promo code Submit button, but no RestorePurchases
            // row.
            Assert.Contains("Submit: (button)", shown);
            Assert.DoesNotContain("RestorePurchases", shown);
        }

        [Fact]
        public void PromoCode_EmptyAsked_UnknownRefused_KnownGrantsItems_EnableHintsTurnsHintsOn()
        {
            using var play = InStore();
            // Submitting an empty field answers with a prompt, and Submit is then shown as not
            // pressable.
            string shown = play.Run("click Submit");
            Assert.Contains(Play.Message("Please enter a promocode"), shown);
            Assert.Contains("Submit: (button, can't be pressed)", shown);

            shown = play.Run("click Yes", "type PromoCode NOPE", "click Submit");
            // The refusal text is taken from the server by consuming the same unknown code over
            // HTTP, so the test does not fix its wording.
            string refused = JsonMapper.ToObject<Response>(play.Api("PromoCode/Consume", Play.Form("PromoCode", "NOPE"))).Message;
            Assert.Contains(Play.Message(refused), shown);

            play.Server.AddPromoCode("CODE", "bomb", "clone");
            shown = play.Run("click Yes", "type PromoCode CODE", "click Submit", "click Yes");
            // After a known code the field is cleared and Submit can be pressed again.
            Assert.Contains("PromoCode: []", shown);
            Assert.Contains("Submit: (button)", shown);
            Assert.Equal(new[] { true, true, false }, Owned("Bomb", "Clone", "Drone"));
            Assert.Equal(new[] { "bomb", "clone" }, Held(play));

            Assert.False(GameHelper.Singleton.EnableHints);
            // The text "enable hints" turns on EnableHints and adds no items on the server.
            play.Run("type PromoCode enable hints", "click Submit", "click Yes");
            Assert.True(GameHelper.Singleton.EnableHints);
            Assert.Equal(new[] { "bomb", "clone" }, Held(play));
        }

        [Fact]
        public void Screenshot_IsAPngOfTheBoardsSize_InThePersistentDataFolder()
        {
            using var play = new Play();
            ScreenshotHelper.SaveScreenshot();

            var png = File.ReadAllBytes(Path.Combine(play.DataPath, "Screenshot.png"));
            // Reads a big-endian four-byte integer. A PNG has "IHDR" at byte 12, after its 8-byte
            // signature and 4-byte chunk length, followed by the width at byte 16 and the height
            // at byte 20.
            int Int(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            var g = GameHelper.Singleton;
            // The board's width in pixels scales Screen.width by the board's width, CellWidth
            // times Columns, over ScreenWidth. The height keeps the board's Rows to Columns ratio.
            int width = (int)(Screen.width * g.CellWidth * g.Columns / g.ScreenWidth);    // the board's columns, in screen pixels
            Assert.Equal("IHDR", System.Text.Encoding.ASCII.GetString(png, 12, 4));
            // With this device's screen and board settings, that comes to 956 by 1092 pixels.
            Assert.Equal((956, 1092), (width, width * g.Rows / g.Columns));
            Assert.Equal((width, width * g.Rows / g.Columns), (Int(16), Int(20)));
        }
    }
}
