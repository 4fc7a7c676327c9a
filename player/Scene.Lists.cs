// The console player's scene (see Scene.cs): the five list screens (Search, Edit, Stats, Store,
// Tutorials), each a DynamicScrollViewController with its ItemProvider, its scroll view (child 0 the
// content) and its row templates, inactive, with the children the scripts find by name; the search
// bar's Go button and solved filter; the Pro prefab that the store loads.
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Providers;
using Assets.Scripts.Providers.Account;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public partial class Scene
    {
        /// <summary>
        /// Relies on earlier steps: BuildGames for BoxPrefabs, and BuildCore and BuildMenu for
        /// Providers, Rest, PurchaseHelper and PanelInput. Calling it before those steps would
        /// leave nulls in the rows.
        /// </summary>
        void BuildLists()
        {
            var search = List(SearchScreen, SceneTypeEnum.Search);
            // Search and Edit share the single PuzzleProvider on the Providers object. The rows
            // built with mine set get their own providers.
            search.puzzleProvider = Providers.GetComponent<PuzzleProvider>();
            // The row template is stored in item and is not placed in the content. It stays an
            // inactive sibling of the scroll view.
            search.item = PuzzleRow(search, false).gameObject;
            search.emptyItem = NoItems("No puzzles found");
            // The padding row is a tappable template with a Name label and an inactive "Expanded
            // Panel", matching the shape of a puzzle row.
            var padding = Row("Padding", search);
            padding.name = Label("Name", padding.gameObject);
            Ui("Expanded Panel", padding.gameObject, false);
            search.padding = padding.gameObject;
            search.pnlInput = PanelInput.transform;
            // The Solved toggle is parented to PanelInput under MainButtons, not to the Search
            // screen, so it lives in the shared search bar.
            search.solvedFilter = Ui("Solved", PanelInput).AddComponent<Toggle>();
            Label("Text", search.solvedFilter.gameObject, "Solved");
            // Flipping the toggle and pressing Go both call FetchPuzzles on the Search list.
            search.solvedFilter.onValueChanged.AddPersistentListener(search, "FetchPuzzles");
            // This path must match the children BuildMenu creates: InputField, then "Go Button
            // Background", then "Go Button". If any of those is renamed, Find returns null and
            // this line throws during loading.
            PanelInput.transform.Find("InputField/Go Button Background/Go Button").GetComponent<Button>().onClick.AddPersistentListener(search, "FetchPuzzles");

            var edit = List(EditScreen, SceneTypeEnum.Edit);
            edit.puzzleProvider = Providers.GetComponent<PuzzleProvider>();
            edit.item = PuzzleRow(edit, true).gameObject;
            edit.emptyItem = NoItems("No puzzles yet");

            var stats = List(StatsScreen, SceneTypeEnum.Stats);
            stats.userStats = Providers.GetComponent<UserStatsProvider>();
            // The User and Level rows pass false, so they get no Button and do not react to taps.
            var user = Row("User", stats, false);
            var userPanel = Img("Collapsed Panel", user.gameObject).gameObject;
            Label("Name", userPanel);
            Label("User", userPanel);
            Label("Points", userPanel);
            stats.item = user.gameObject;
            var level = Row("Level", stats, false);
            var levelPanel = Ui("Panel", level.gameObject);
            Label("LvlCurrent", levelPanel);
            Label("LvlNext", levelPanel);
            Label("Points", levelPanel);
            // The level progress bar starts empty, with a fill amount of 0.
            Img("ProgressBar", levelPanel).fillAmount = 0;
            stats.level = level.gameObject;

            var store = List(StoreScreen, SceneTypeEnum.Store);
            var product = BoxRow("Item", store);
            // The Find works only because BoxRow names its panel "Collapsed Panel".
            Label("Price", product.transform.Find("Collapsed Panel").gameObject);
            product.purchaseHelper = PurchaseHelper;
            store.item = product.gameObject;
            var restore = Row("Restore", store, false);
            // The Restore row holds a RestoreHelper that shares the scene's single PurchaseHelper.
            // Its button calls RestorePurchases on that same helper.
            restore.gameObject.AddComponent<RestoreHelper>().purchaseHelper = PurchaseHelper;
            Label("Text", Btn("RestorePurchases", restore.gameObject, PurchaseHelper, "RestorePurchases").gameObject, "Restore purchases");
            store.restore = restore.gameObject;
            var promo = Row("Promo", store, false);
            // This row gets its own PromocodeProvider, separate from the one on Providers, and
            // binds its input field and submit button.
            var promoCode = promo.gameObject.AddComponent<PromocodeProvider>();
            promoCode.Rest = Rest;
            promoCode.PromoCode = Field("PromoCode", promo.gameObject);
            promoCode.SubmitBtn = Btn("Submit", promo.gameObject, promoCode, "Submit");
            store.promo = promo.gameObject;
            // An empty store list shows a bare, blank "Padding" asset instead of a "No items"
            // message.
            store.emptyItem = Engine.Asset(Ui("Padding", null));
            // The Pro prefab mirrors a box: a sprite plus an inactive canvas with an "Owned"
            // label. It is registered at "Prefabs/Pro".
            var pro = Obj("Pro");
            pro.AddComponent<SpriteRenderer>().sprite = Art("Pro");
            var owned = Ui("Canvas", pro, false);
            owned.AddComponent<Canvas>();
            Label("Owned", owned, "Owned");
            Prefab("Prefabs/Pro", pro);

            var tutorials = List(TutorialsScreen, SceneTypeEnum.Tutorials);
            var lesson = BoxRow("Lesson", tutorials);
            Label("Description1", lesson.transform.Find("Collapsed Panel").gameObject);
            Label("Description2", lesson.transform.Find("Collapsed Panel").gameObject);
            // BoxRow builds its row with the default button value, so the Button found here
            // exists. Tapping it calls TutorialClick on the row's own controller.
            lesson.GetComponent<Button>().onClick.AddPersistentListener(lesson, "TutorialClick");
            tutorials.item = lesson.gameObject;
        }

        /// <summary>The screen's list: its scroll view is child 0 of the screen, its content child 0 of the scroll view.</summary>
        DynamicScrollViewController List(GameObject screen, SceneTypeEnum type)
        {
            // Each list screen gets its own ItemProvider, separate from the one on Providers, and
            // that provider shares the scene's Rest.
            var list = screen.AddComponent<DynamicScrollViewController>();
            screen.AddComponent<ItemProvider>().Rest = Rest;
            list.Scene = type;
            list._mainButtonsController = Menu;
            // The scroll view is created before any row template. That ordering is what keeps it
            // at child 0 of the screen, because Row adds the templates to the same screen
            // afterwards.
            var scroll = Ui("Scroll View", screen);
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(1080, 1500);
            list.scrollRect = scroll.AddComponent<ScrollRect>();
            scroll.AddComponent<ScrollDragHandler>();
            var content = Ui("Content", scroll);
            // The list's scrollContent and the ScrollRect's content are the same RectTransform.
            // Its VerticalLayoutGroup stacks the rows.
            list.scrollContent = list.scrollRect.content = (RectTransform)content.transform;
            list.gridLayout = content.AddComponent<VerticalLayoutGroup>();
            return list;
        }

        /// <summary>A row template, inactive beside the scroll view, the height of a collapsed row; a button where it is tapped.</summary>
        static ScrollItemController Row(string name, DynamicScrollViewController list, bool button = true)
        {
            // The row is parented to the list's screen and left inactive, so the template itself
            // is never shown.
            var row = Ui(name, list.gameObject, false);
            ((RectTransform)row.transform).sizeDelta = new Vector2(1000, 200);
            row.AddComponent<Image>();
            if (button) row.AddComponent<Button>();
            // The preferred height matches the 200-unit height in sizeDelta, so the layout group
            // gives each collapsed row exactly that height.
            row.AddComponent<LayoutElement>().preferredHeight = 200;
            var item = row.AddComponent<ScrollItemController>();
            item.dynamicScrollView = list;
            // This reads list.scrollContent, so the list must come from List before any Row is
            // made. Otherwise the row would hold null.
            item.scrollContent = list.scrollContent;
            // Each row keeps 10 units of spacing for its own layout use.
            item._spacing = 10;
            return item;
        }

        /// <summary>A store or lesson row: its name and the "Box" slot where the list puts the box it shows.</summary>
        static ScrollItemController BoxRow(string name, DynamicScrollViewController list)
        {
            var item = Row(name, list);
            var panel = Img("Collapsed Panel", item.gameObject).gameObject;
            item.name = Label("Name", panel);
            // "Box" is an empty UI slot, without an image of its own.
            Ui("Box", panel);
            return item;
        }

        /// <summary>
        /// A puzzle row: collapsed, its figures (the author's, on Search) or its date and delete button
        /// (the user's own, on Edit); expanded, its screenshot and buttons.
        /// </summary>
        ScrollItemController PuzzleRow(DynamicScrollViewController list, bool mine)
        {
            var item = Row("Puzzle", list);
            var panel = Img("Collapsed Panel", item.gameObject).gameObject;
            item.name = Label("Name", panel);
            // Edit rows show the date, a delete button and an expand icon. Search rows instead
            // show the author's name, the download, difficulty and star figures, and a rank with
            // its fill image.
            if (mine)
            {
                Label("Date", panel);
                Btn("Delete Button", panel);
                Img("Expand", panel).sprite = Art("expand");
            }
            else
            {
                Label("UserName", panel);
                Label("Dwnld Txt", panel);
                Label("Dfclt Txt", panel);
                Label("Star Txt", panel);
                var rank = Ui("Rank", panel);
                Label("Rank", rank);
                item.RankFillColor = Img("FillColor", rank);
            }

            // The expanded panel starts inactive and is 600 units tall, against the 200 units of
            // the collapsed row.
            var expanded = Img("Expanded Panel", item.gameObject, false).gameObject;
            item.expandItemRT = (RectTransform)expanded.transform;
            item.expandItemRT.sizeDelta = new Vector2(1000, 600);
            item.screenshot = Img("Screenshot", expanded);
            ((RectTransform)item.screenshot.transform).sizeDelta = new Vector2(500, 480);
            var shot = item.screenshot.gameObject.AddComponent<ScreenshotController>();
            // All screenshot controllers share the one BoxPrefabs list built by BuildGames.
            shot.Boxes = BoxPrefabs;
            // The screenshot looks up background sprites named "Background_" plus the name, while
            // the background prefabs carry sprites with the bare name.
            shot.Backgrounds = new List<Sprite> { Art("Background_Serenity"), Art("Background_Moon"), Art("Background_JungleStorm") };
            if (mine)
            {
                // The stats panel starts hidden and holds one label per figure, plus a rank label
                // and a rank fill image starting at 0. The Stats button toggles it through
                // StatsClick.
                item.stats = Ui("Stats Panel", expanded, false);
                foreach (var figure in new[] { "Points", "Difficulty", "Solved", "Rating", "Downloads" }) Label(figure, item.stats);
                Label("Rank", Ui("Rank", item.stats));
                Img("FillColor", Ui("RankDisplay", item.stats)).fillAmount = 0;
                item.statsBtnText = Label("Text", Btn("Stats", expanded, item, "StatsClick").gameObject, "Stats");
                // Each Edit row carries its own stat provider and puzzle provider, both sharing
                // the scene's Rest.
                item.gameObject.AddComponent<PuzzleStatProvider>().Rest = Rest;
                item.gameObject.AddComponent<PuzzleProvider>().Rest = Rest;
            }
            else Btn("Play", expanded, item, "PlayClick");
            Btn("Share", expanded, item, "ShareClick");
            return item;
        }

        /// <summary>The row an empty list shows; a prefab, since the list places it without activating it.</summary>
        static GameObject NoItems(string text)
        {
            // The row has no parent and becomes an asset through Engine.Asset rather than a
            // Resources prefab.
            var row = Ui("No Items", null);
            Label("Text", row, text);
            return Engine.Asset(row);
        }
    }
}
