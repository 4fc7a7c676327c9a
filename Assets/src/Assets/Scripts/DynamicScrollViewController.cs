/*
 * Fills one vertical scroll list whose contents depend on the scene chosen in the inspector: paged
 * puzzle search results, the user's own local and uploaded puzzles, a leaderboard with the user's
 * level progress, tutorial or unit-test lists, or a store. Awake stores that scene in
 * GameHelper.Singleton and subscribes to the matching provider callback. OnEnable starts the fetch
 * for the scene each time the panel is shown. The callbacks then clone row prefabs under
 * gridLayout and call SetContentHeight so the scroll content is as tall as its rows. Search paging
 * state is shared by the scroll listener, FetchPuzzles, ReFetchPuzzles and LoadPuzzles, and store
 * rows are kept in a list so that ownership from ItemProvider can be applied after they are built.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Entities;
using Assets.Scripts.Extensions;
using Assets.Scripts.Providers.Account;

namespace Assets.Scripts
{
    /// <summary>
    /// Awake replaces any inspector-assigned itemProvider with the ItemProvider component on the
    /// same GameObject, so the store scene needs that component beside this one.
    /// </summary>
    public class DynamicScrollViewController : MonoBehaviour
    {
        public int noOfItems;
        /// <summary>
        /// Row prefab cloned for every puzzle, leaderboard user, tutorial, unit test and store
        /// entry.
        /// </summary>
        public GameObject item;
        /// <summary>
        /// Parent of all rows; counting its ScrollItemController children gives each row's _index
        /// and the content height.
        /// </summary>
        public VerticalLayoutGroup gridLayout;
        /// <summary>
        /// Its height is written by SetContentHeight and read by the scroll listener, and its
        /// children are destroyed by the two clear methods.
        /// </summary>
        public RectTransform scrollContent;
        public ScrollRect scrollRect;
        public SceneTypeEnum Scene;
        public MainButtonsController _mainButtonsController;
        public Transform pnlInput;
        public Toggle solvedFilter;
        /// <summary>
        /// True from the moment a page is requested until LoadPuzzles runs, so scroll events and
        /// searches cannot start overlapping requests.
        /// </summary>
        private bool _fetchingPuzzles = false;
        /// <summary>
        /// Cleared when a page comes back empty, which stops scroll paging until a new search
        /// resets it.
        /// </summary>
        private bool _shouldFetchPuzzles = true;
        /// <summary>
        /// Index of the last requested search page; scroll paging increments it and new searches
        /// reset it to 0.
        /// </summary>
        private int _pageIndex = 0;
        public GameObject emptyItem;
        public GameObject promo;
        public GameObject restore;
        public GameObject level;
        public GameObject padding;
        /// <summary>
        /// Only a scratch value inside LoadPuzzles for the rank bar.
        /// </summary>
        private float fillAmount;
        public UserStatsProvider userStats;
        public PuzzleProvider puzzleProvider;
        public ItemProvider itemProvider;
        /// <summary>
        /// Store rows built by LoadStoreItems; it stays null until the store has been loaded, and
        /// UpdateUIForUserItems and SetAllOwned walk it.
        /// </summary>
        private List<GameObject> items;

        private void Awake()
        {
            // Set before InitializeList, which switches on LoadedScene to decide what to subscribe
            // and load.
            GameHelper.Singleton.LoadedScene = this.Scene;

            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Search)
            {
                // Only the search list pages on scroll; every other scene loads its rows in one
                // go.
                scrollRect.onValueChanged.AddListener((value) =>
                  {
                      var height = scrollContent.sizeDelta.y;
                      var yPosition = scrollContent.anchoredPosition.y;

                      // Requests the next page once the scrolled offset passes 60% of the content
                      // height: with a height of 2000 and an anchored y of 1300 the ratio is 0.65,
                      // so page _pageIndex + 1 is fetched.
                      if (!_fetchingPuzzles && _shouldFetchPuzzles && (yPosition / height > 0.6))
                      {
                          // Set before the request so the many value-changed events fired while
                          // the user keeps scrolling do not queue the same page again.
                          _fetchingPuzzles = true;
                          var searchSetting = GetSearchSetting();
                          _pageIndex = _pageIndex + 1;
                          searchSetting.PageIndex = _pageIndex;
                          puzzleProvider.FetchPuzzles(searchSetting, PuzzleFetchSource.ViaScroll);
                      }
                  });
            }

            // Looked up here rather than relying on the inspector, before OnEnable subscribes to
            // its callback.
            itemProvider = GetComponent<ItemProvider>();

            InitializeList();
        }

        /// <summary>
        /// Restarts paging at page 0 with the current search settings, and scroll paging with it.
        /// </summary>
        public void ReFetchPuzzles()
        {
            // Unlike FetchPuzzles this does not scroll back to the top; it sets PageIndex 0 on the
            // settings explicitly and clears the old rows before asking for the first page.
            if (!_fetchingPuzzles)
            {
                _fetchingPuzzles = true;
                _shouldFetchPuzzles = true;
                var searchSetting = GetSearchSetting();
                _pageIndex = 0;
                searchSetting.PageIndex = _pageIndex;
                ClearScrollContent();
                puzzleProvider.FetchPuzzles(searchSetting, PuzzleFetchSource.ViaSearch);
            }
        }

        /// <summary>
        /// Edit-scene callback: clears again before building, so rows added between the request in
        /// OnEnable and this reply are not kept.
        /// </summary>
        void PuzzleProvider_onFetchPuzzlesByUserCallback(IEnumerable<Puzzle> puzzles)
        {
            ClearScrollContent();
            LoadEditList(puzzles);
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        void OnEnable()
        {
            // Resets the main camera to an orthographic size of 5 with no rotation each time the
            // list is shown.
            Camera.main.orthographicSize = 5f;
            Camera.main.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));

            // Reassigned on every enable because LoadedScene is global state that LoadGame,
            // LoadPuzzles and the header logic read.
            GameHelper.Singleton.LoadedScene = this.Scene;
            _mainButtonsController.ViewHeader(true);

            if (GameHelper.Singleton.LoadedScene != SceneTypeEnum.Search)
            {
                _mainButtonsController.ViewHeaderImage(true);
            }

            MessageBoxController.Close();

            switch (GameHelper.Singleton.LoadedScene)
            {
                case SceneTypeEnum.Search:
                    // Search results are kept across re-enables; a new first page is fetched only
                    // when RefetchPuzzles has been set, and the flag is cleared so it happens
                    // once.
                    if (GameHelper.Singleton.RefetchPuzzles)
                    {
                        FetchPuzzles();
                        GameHelper.Singleton.RefetchPuzzles = false;
                    }

                    break;
                case SceneTypeEnum.Edit:
                    // Clears the old rows right away; the new ones arrive through
                    // PuzzleProvider_onFetchPuzzlesByUserCallback.
                    ClearScrollContent();
                    puzzleProvider.FetchPuzzlesByUser();
                    break;
                case SceneTypeEnum.Stats:
                    FetchStats();
                    break;
                case SceneTypeEnum.Store:
                    // The store is rebuilt from scratch on each enable, and
                    // ClearStoreScrollContent destroys the old rows immediately so
                    // SetContentHeight in LoadStoreItems does not count them.
                    ClearStoreScrollContent();
                    // Subscribed on every enable and removed in OnDisable, so the handler is
                    // attached once at a time; the rows are built before GetUserItems so items
                    // exists when ownership arrives.
                    itemProvider.onGetUserItemsCallback += OnGetUserItemsComplete;
                    LoadStoreItems();
                    GetUserItems();
                    break;
                case SceneTypeEnum.Tutorials:
                    // The tutorial notice is shown only the first time this flag is unset.
                    if (!GameHelper.Singleton.TutorialSceneHasBeenSeen)
                    {
                        GameHelper.Singleton.TutorialSceneHasBeenSeen = true;

                        MessageBoxController.Show(MessageBoxIds.ViewAllTutorial, MsgBoxButtons.OK, (id, result) =>
                        {
                            MessageBoxController.Close();
                        }, true);
                    }
                    break;
            }
        }

        void OnDisable()
        {
            // Only the store handler is detached here; the search, edit and stats subscriptions
            // made in InitializeList stay for the life of this object.
            if (itemProvider != null)
            {
                itemProvider.onGetUserItemsCallback -= OnGetUserItemsComplete;
            }
        }

        public void GetUserItems()
        {
            itemProvider.GetUserItems();
        }

        void RemoveOwnedLabel()
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    var scrollItem = item.GetComponent<ScrollItemController>();
                    scrollItem.SetOwned(false);

                    if (item.name.Contains("Container"))
                    {
                        item.GetComponent<ScrollItemController>().SetPurpleBoxOwned(false);
                    }
                }
            }
        }

        public void SetContentHeight()
        {
            // GetComponentsInChildren skips inactive objects by default, so only active rows
            // count; three rows of heights 120, 120 and 80 give a content height of 320.
            var height = gridLayout.GetComponentsInChildren<ScrollItemController>().Sum(x => x.GetHeight());
            this.scrollContent.sizeDelta = new Vector2(scrollContent.sizeDelta.x, height);
        }

        public void LoadGame(Puzzle puzzle, decimal points, bool isSolved)
        {
            // Records the download before handing the puzzle, its points and solved state to the
            // play flow.
            puzzleProvider.AddPuzzleDownloadCount(puzzle.Id);
            _mainButtonsController.PlayButtonClick(puzzle, points, isSolved);
        }

        public void LoadGame(string puzzleName)
        {
            // With a puzzle name, Edit opens it in the editor and Tutorials plays it as a
            // tutorial; other scenes do nothing.
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Edit)
            {
                _mainButtonsController.CreateButtonClick(puzzleName, false);
            }

            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Tutorials)
            {
                _mainButtonsController.PlayTutorialButtonClick(puzzleName);
            }
        }

        #region Puzzles

        void InitializeList()
        {
            // Search, Edit, Stats and Store return early because their rows arrive later through
            // callbacks or OnEnable, and those paths size the content themselves; only Tutorials
            // and UnitTests build rows here and fall through to SetContentHeight.
            switch (GameHelper.Singleton.LoadedScene)
            {
                case SceneTypeEnum.Search:
                    if (puzzleProvider != null)
                    {
                        puzzleProvider.onFetchPuzzlesCallback += LoadPuzzles;
                        // Search is the only scene that fetches in Awake as well as subscribing;
                        // Edit only subscribes and fetches in OnEnable.
                        FetchPuzzles();
                    }
                    return;
                case SceneTypeEnum.Edit:
                    if (puzzleProvider != null)
                    {
                        puzzleProvider.onFetchPuzzlesByUserCallback += PuzzleProvider_onFetchPuzzlesByUserCallback;
                    }
                    return;
                case SceneTypeEnum.Stats:
                    userStats.onFetchTopUsersCallback += LoadStats;
                    return;
                case SceneTypeEnum.Store:
                    return;
                case SceneTypeEnum.Tutorials:
                    LoadTutorialsList();
                    break;
                case SceneTypeEnum.UnitTests:
                    LoadUnitTestList();
                    break;
            }

            //Dirty resizing
            SetContentHeight();
        }

        public void UpdateUIForUserItems(IEnumerable<string> userItems)
        {
            // Item names are compared in lowercase, and owning the pro version marks every store
            // row as owned.
            if (userItems.Any(x => x == BoxTypeEnum.ProVersion.ToString().ToLower()))
            {
                //Pro version
                SetAllOwned();
            }
            else
            {
                foreach (var item in items)
                {
                    var ctrl = item.GetComponent<ScrollItemController>();

                    // Rows renamed "Containers (2)" in LoadStoreItems still match here. "red"
                    // marks the main box owned, "purple" marks the second box, and "container"
                    // marks both.
                    if (item.name.Contains("Container"))
                    {
                        if (userItems.Contains("red"))
                        {
                            ctrl.SetOwned(true);
                        }
                        if (userItems.Contains("purple"))
                        {
                            ctrl.SetPurpleBoxOwned(true);
                        }
                        if (userItems.Contains("container"))
                        {
                            ctrl.SetOwned(true);
                            ctrl.SetPurpleBoxOwned(true);
                        }
                        else
                        {
                            // Any container row without the "container" item is enabled for
                            // purchase, even when "red" or "purple" has already marked one of its
                            // boxes as owned.
                            ctrl._enabled = true;
                        }
                    }
                    else if (!userItems.Any(x => x == ctrl.itemName.ToLower()))
                    {
                        ctrl._enabled = true;
                    }
                    else
                    {
                        ctrl.SetOwned(true);
                    }
                }
            }
        }

        void OnGetUserItemsComplete(IEnumerable<UserItem> userItems)
        {
            Debug.Log("Fetched user items");
            // Reduces each UserItem to its Name before the ownership pass.
            this.UpdateUIForUserItems(userItems.Select(x => x.Name));
        }
        #endregion

        #region Stats

        public void FetchStats()
        {
            // Clears the old leaderboard first; LoadStats builds the new one when FetchTopUsers
            // calls back.
            ClearScrollContent();
            userStats.FetchTopUsers();
        }

        void LoadStats(IEnumerable<UserStatBase> userStatCol)
        {
            // The level row is created first so it sits above the ranked rows; it is filled in
            // later when the user's own stats arrive.
            var levelItem = InstantiateNewItem(level);

            // Declared as null first so the lambda can refer to itself and unsubscribe after its
            // first call, which keeps repeated LoadStats calls from stacking handlers that write
            // to old rows.
            UserStatsProvider.GetUserStatResultMethod handler = null;

            handler = (userStatDetail) =>
            {
                // Progress within the current level. For example, with a total of 150, a current
                // mark of 100 and a next mark of 200, the panel shows "50 of 100" and the bar
                // fills 0.5. If the next mark equals the current mark, the bar is full.
                var total = userStatDetail.TotalEarned + userStatDetail.TotalRetention + userStatDetail.TotalWon;
                var pointsIntoLevel = total - (decimal)userStatDetail.CurrentLevelMark;
                var pointsForLevel = (decimal)(userStatDetail.NextLevelMark - userStatDetail.CurrentLevelMark);

                var panelTransform = levelItem.transform.Find("Panel");

                var currentLevel = panelTransform.Find("LvlCurrent").GetComponent<Text>();
                currentLevel.text = userStatDetail.CurrentLevel.ToString();

                var nextLevel = panelTransform.Find("LvlNext").GetComponent<Text>();
                nextLevel.text = (userStatDetail.CurrentLevel + 1).ToString();

                var points = panelTransform.Find("Points").GetComponent<Text>();
                points.text = string.Format("{0} of {1}", pointsIntoLevel, pointsForLevel);

                var progressBar = panelTransform.Find("ProgressBar").GetComponent<Image>();
                progressBar.fillAmount = pointsForLevel == 0 ? 1 : (float)(pointsIntoLevel / pointsForLevel);

                this.userStats.onGetUserStatCallback -= handler;
            };

            // Subscribed before GetUserStat so a reply raised during that call is not missed.
            userStats.onGetUserStatCallback += handler;
            userStats.GetUserStat();

            foreach (var user in userStatCol)
            {
                GameObject newItem = GameObject.Instantiate(item);
                // Leaderboard rows are named by rank, and the same rank is shown in the "Name"
                // text.
                newItem.name = user.Rank.ToString();

                var panel = newItem.transform.Find("Collapsed Panel");
                // The current user's row gets a fixed purple tint, and the alpha set on the next
                // line replaces the 1 given to the constructor.
                if (user.BelongsToUser)
                {
                    var img = panel.GetComponent<Image>();
                    var color = new Color(177f / 255f, 37f / 255f, 171f / 255f, 1f);
                    color.a = 195f / 255f;
                    img.color = color;
                }

                Text txt = panel.FindTextComponent("Name");
                txt.text = user.Rank.ToString();

                txt = panel.FindTextComponent("User");
                txt.text = user.UserName;

                txt = panel.FindTextComponent("Points");
                txt.text = user.Points.ToString();

                newItem.transform.SetParent(gridLayout.transform);
                // SetParent keeps the world scale by default, which changes the local scale under
                // a scaled canvas, so it is reset to 1 after parenting; every row builder here
                // does the same.
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);
            }

            SetContentHeight();
        }
        #endregion  

        /// <summary>
        /// Full restart of a search: old rows are removed, the view jumps to the top and paging
        /// flags are reset, but only when no request is already running.
        /// </summary>
        public void FetchPuzzles()
        {
            if (!_fetchingPuzzles)
            {
                ClearScrollContent();
                ScrollToTop();
                _fetchingPuzzles = true;
                _shouldFetchPuzzles = true;
                _pageIndex = 0;
                puzzleProvider.FetchPuzzles(GetSearchSetting(), PuzzleFetchSource.ViaSearch);
            }
        }

        public void ScrollToTop()
        {
            // (0, 1) is the left and top edge, which is the start of a vertical list.
            scrollRect.normalizedPosition = new Vector2(0, 1);
        }

        void LoadPuzzles(IEnumerable<PuzzleExtended> puzzles, PuzzleFetchSource fetchSource)
        {
            // Cleared before anything else so any reply, even an empty page, unblocks the next
            // request.
            _fetchingPuzzles = false;

            // An empty page marks the end of the results. No further scroll fetches happen until
            // FetchPuzzles or ReFetchPuzzles resets _shouldFetchPuzzles.
            if (puzzles.Count() == 0)
            {
                _shouldFetchPuzzles = false;

                // On screens that need adjustment, reaching the end by scrolling adds one blank
                // padding row, but only when more than nine rows already exist.
                if (GameHelper.Singleton.NeedsScreenAdjustment &&
                    fetchSource == PuzzleFetchSource.ViaScroll)
                {
                    var itemsCount = gridLayout.GetComponentsInChildren<ScrollItemController>().Count();

                    if (itemsCount > 9)
                    {
                        var emptyItem = InstantiateNewItem(padding);
                        var scrollItemCtrl = emptyItem.GetComponent<ScrollItemController>();
                        scrollItemCtrl.name.text = string.Empty;
                    }
                }
            }

            // The "no results" placeholder appears only for a search that returns nothing, not for
            // an empty later page reached by scrolling.
            if (puzzles.Count() == 0 &&
                fetchSource == PuzzleFetchSource.ViaSearch)
            {
                InstantiateNoItem();
            }

            foreach (var puzzle in puzzles)
            {
                GameObject newItem = GameObject.Instantiate(item);
                newItem.name = puzzle.Name;

                var scrollItem = newItem.GetComponent<ScrollItemController>();
                scrollItem._puzzleRank = puzzle.Rank;
                scrollItem._puzzle = puzzle;
                // The row inherits the solved filter that produced this result set.
                scrollItem._isSolved = solvedFilter.isOn;

                fillAmount = (float)puzzle.Rank;
                // Rank fills a ten-step bar: a rank of 7.5 fills 0.75, a negative rank fills 0,
                // and Image.fillAmount clamps anything above 10 to a full bar.
                scrollItem.RankFillColor.fillAmount = fillAmount < 0 ? 0 : fillAmount / 10;

                #region Panel Info
                var panel = newItem.transform.Find("Collapsed Panel");

                Text txt = panel.FindTextComponent("UserName");
                // The chained assignment also stores the creator name on the row controller.
                txt.text = scrollItem._userName = puzzle.CreatedByName;

                txt = panel.FindTextComponent("Dwnld Txt");
                txt.text = puzzle.TotalDownloads.ToString();

                txt = panel.FindTextComponent("Dfclt Txt");
                txt.text = puzzle.Difficulty.ToString();

                txt = panel.FindTextComponent("Star Txt");
                txt.text = puzzle.Rating.ToString();

                txt = panel.Find("Rank").FindTextComponent("Rank");
                txt.text = puzzle.Rank.ToString();
                #endregion

                newItem.transform.SetParent(gridLayout.transform);
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);

                // _index is the row's position once it is parented; the third row under gridLayout
                // gets 2.
                newItem.GetComponent<ScrollItemController>()._index = gridLayout.GetComponentsInChildren<ScrollItemController>().Count() - 1;

                if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Search ||
                    GameHelper.Singleton.LoadedScene == SceneTypeEnum.Edit)
                {
                    // Screenshots are drawn from the puzzle data only in the Search and Edit
                    // scenes.
                    newItem.GetComponent<ScrollItemController>().LoadScreenshot(puzzle.Data);
                }
            }

            //Dirty resizing
            SetContentHeight();
        }
        #region Edit
        /// <summary>
        /// Local files are listed before the puzzles returned by the server, and isContentAdded
        /// records whether either source produced a row.
        /// </summary>
        private void LoadEditList(IEnumerable<Puzzle> puzzles)
        {
            var isContentAdded = false;

            //First adding non saved puzzles
            string[] fileList = Directory.GetFiles(GameHelper.Singleton.PuzzlePath);
            foreach (var filePath in fileList)
            {
                var name = Path.GetFileNameWithoutExtension(filePath);
                // Only files whose name contains "puzzle" are listed, and "puzzle_game" is
                // excluded.
                if (name == "puzzle_game" || !name.Contains("puzzle"))
                {
                    continue;
                }

                isContentAdded = true;

                Game game = XmlSerializerWrapper.DeserializeToObjectFromFile<Game>(filePath);


                GameObject newItem = GameObject.Instantiate(item);
                // The row name is the file name without extension and without its first seven
                // characters.
                newItem.name = Path.GetFileNameWithoutExtension(filePath).Substring(7);

                var panel = newItem.transform.Find("Collapsed Panel");
                var expandPanel = panel.Find("Expand");
                // Local rows cannot be expanded, and their "Pending" italic date sets them apart
                // from uploaded puzzles.
                expandPanel.gameObject.SetActive(false);

                #region Date
                var date = panel.Find("Date").GetComponent<Text>();
                date.text = "Pending";
                date.fontStyle = FontStyle.Italic;
                #endregion

                #region Delete button
                var scrollItem = newItem.GetComponent<ScrollItemController>();
                // Every deletable row reports back to onPuzzleDelete so the empty placeholder can
                // appear after the last one goes.
                scrollItem.onPuzzleDeleteEvent += onPuzzleDelete;
                var deleteButton = panel.Find("Delete Button").GetComponent<Button>();
                deleteButton.onClick.AddListener(() =>
                {
                    // Local rows pass their file path to RemoveClick, while server rows pass null.
                    scrollItem.RemoveClick(filePath);
                });
                #endregion

                newItem.transform.SetParent(gridLayout.transform);
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);

                newItem.GetComponent<ScrollItemController>()._index = gridLayout.GetComponentsInChildren<ScrollItemController>().Count() - 1;
                // Clicking a local row is switched to the edit action instead of the default one.
                newItem.GetComponent<ScrollItemController>().ChangeListenerToEditClick();
            }

            foreach (var puzzle in puzzles)
            {
                isContentAdded = true;
                GameObject newItem = GameObject.Instantiate(item);
                newItem.name = puzzle.Name;

                var panel = newItem.transform.Find("Collapsed Panel");
                #region Date
                var date = panel.Find("Date").GetComponent<Text>();
                date.text = puzzle.CreatedDate.ToShortDateString();
                #endregion

                #region Rank
                var expandedPanel = newItem.transform.Find("Expanded Panel");
                var statsPanel = expandedPanel.transform.Find("Stats Panel");
                var statsRank = statsPanel.transform.Find("Rank").Find("Rank").GetComponent<Text>();
                #endregion

                #region Delete button
                var scrollItem = newItem.GetComponent<ScrollItemController>();
                scrollItem.onPuzzleDeleteEvent += onPuzzleDelete;

                var deleteButton = panel.Find("Delete Button").GetComponent<Button>();
                deleteButton.onClick.AddListener(() =>
                {
                    scrollItem.RemoveClick(null);
                });
                #endregion

                scrollItem._puzzle = puzzle;
                scrollItem.LoadScreenshot(puzzle.Data);

                newItem.transform.SetParent(gridLayout.transform);
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);

                newItem.GetComponent<ScrollItemController>()._index = gridLayout.GetComponentsInChildren<ScrollItemController>().Count() - 1;
            }

            // The placeholder is shown only when neither the folder nor the server produced a row.
            if (!isContentAdded)
            {
                InstantiateNoItem();
            }

            //Dirty resizing
            SetContentHeight();
        }
        #endregion

        void LoadTutorialsList()
        {
            // Loads every TextAsset under Resources/TutorialFiles and skips names containing
            // "Secondary"; the content height is set afterwards by InitializeList.
            var path = "TutorialFiles";

            var levels = Resources.LoadAll(path, typeof(TextAsset));
            foreach (TextAsset level in levels)
            {
                if (level.name.Contains("Secondary"))
                {
                    continue;
                }

                Game game = XmlSerializerWrapper.DeserializeToObject<Game>(level.text);

                GameObject newItem = GameObject.Instantiate(item);
                // The row name drops the first three characters of the asset name; LoadGame later
                // receives this name for the Tutorials scene.
                newItem.name = level.name.Substring(3);

                var panel = newItem.transform.Find("Collapsed Panel");

                #region Description
                var txt = panel.Find("Description1").GetComponent<Text>();
                txt.text = game.Description1;

                txt = panel.Find("Description2").GetComponent<Text>();
                txt.text = game.Description2;
                #endregion

                // The preview box shown in the row is chosen by the tutorial's TutorialType.
                InstantiateBox(game.TutorialType, panel);

                newItem.transform.SetParent(gridLayout.transform);
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);
            }
        }

        void LoadUnitTestList()
        {
            // Same asset filtering as the tutorial list but from Resources/UnitTests, and each row
            // shows only its name.
            var path = "UnitTests";

            var levels = Resources.LoadAll(path, typeof(TextAsset));
            foreach (TextAsset level in levels)
            {
                if (level.name.Contains("Secondary"))
                {
                    continue;
                }

                Game game = XmlSerializerWrapper.DeserializeToObject<Game>(level.text);

                GameObject newItem = GameObject.Instantiate(item);
                newItem.name = level.name.Substring(3);

                var panel = newItem.transform.Find("Collapsed Panel");

                newItem.transform.SetParent(gridLayout.transform);
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);
            }
        }

        #region Store
        private void LoadStoreItems()
        {
            // Replaced on every store load, so ownership updates only touch the rows currently
            // shown.
            items = new List<GameObject>();

            var newItem = GameObject.Instantiate(item);
            newItem.name = "Pro Version (Unlock all)";
            var panel = newItem.transform.Find("Collapsed Panel");

            var priceTxt = panel.Find("Price").GetComponent<Text>();
            // The first row is the pro version, with its price text fixed in code.
            priceTxt.text = "$3.99";

            var box = InstantiateBox(BoxTypeEnum.ProVersion, panel);

            newItem.transform.SetParent(gridLayout.transform);
            newItem.transform.localScale = new Vector3(1f, 1f, 1f);
            newItem.SetActive(true);

            var itemCtrl = newItem.GetComponent<ScrollItemController>();
            // The box's "Canvas" child is the marker that SetOwned shows for the row.
            itemCtrl.ownedIndicator = box.transform.Find("Canvas").gameObject;
            itemCtrl.ChangeListenerToPurchaseClick();
            // Stored in lowercase to match the user item name checked in UpdateUIForUserItems.
            itemCtrl.itemName = BoxTypeEnum.ProVersion.ToString().ToLower();
            items.Add(newItem);

            // The remaining store rows come from the same tutorial files as the tutorial list, one
            // per file not named "Secondary".
            var path = "TutorialFiles";
            var levels = Resources.LoadAll(path, typeof(TextAsset));
            foreach (TextAsset level in levels)
            {
                if (level.name.Contains("Secondary"))
                {
                    continue;
                }

                Game game = XmlSerializerWrapper.DeserializeToObject<Game>(level.text);

                newItem = GameObject.Instantiate(item);
                panel = newItem.transform.Find("Collapsed Panel");

                priceTxt = panel.Find("Price").GetComponent<Text>();
                priceTxt.text = "$0.99";

                box = InstantiateBox(game.TutorialType, panel);

                itemCtrl = newItem.GetComponent<ScrollItemController>();
                itemCtrl.ownedIndicator = box.transform.Find("Canvas").gameObject;
                itemCtrl.ChangeListenerToPurchaseClick();
                itemCtrl.itemName = level.name.Substring(3);
                var name = level.name.Substring(3);
                // The Container row offers two boxes: the second, purple box is shown, the main
                // box is moved 125 units left to make room, and the purple box gets its own owned
                // marker.
                if (name.Equals("Container"))
                {
                    name = "Containers (2)";
                    var purpleBox = (box.transform.Find("Purple").gameObject);
                    purpleBox.SetActive(true);
                    box.transform.position -= new Vector3(125f, 0f, 0);

                    itemCtrl.ownedIndicaterForPurpleBox = purpleBox.transform.Find("Canvas").gameObject;
                }

                newItem.name = name;

                newItem.transform.SetParent(gridLayout.transform);
                newItem.transform.localScale = new Vector3(1f, 1f, 1f);
                newItem.SetActive(true);
                items.Add(newItem);
            }

            // The restore row is added only for users who are not registered, and the promo row
            // always follows.
            if (!GameHelper.Singleton.IsRegistered)
            {
                InstantiateNewItem(restore);
            }

            InstantiateNewItem(promo);

            if (GameHelper.Singleton.NeedsScreenAdjustment)
            {
                InstantiateNewItem(emptyItem);
            }

            //Dirty resizing
            SetContentHeight();
        }
        #endregion
        /// <summary>
        /// Clones a prefab as the last row under gridLayout, resets its scale and activates it,
        /// then returns it so callers can adjust it.
        /// </summary>
        GameObject InstantiateNewItem(GameObject item)
        {
            GameObject newItem = GameObject.Instantiate(item);
            newItem.transform.SetParent(gridLayout.transform);
            newItem.transform.localScale = new Vector3(1f, 1f, 1f);
            newItem.SetActive(true);

            return newItem;
        }

        /// <summary>
        /// Places a preview box of the given type at the panel's "Box" placeholder, using that
        /// placeholder's position and scale and this object's rotation.
        /// </summary>
        GameObject InstantiateBox(BoxTypeEnum type, Transform panel)
        {
            var boxObj = panel.Find("Box");
            GameObject box = null;

            switch (type)
            {
                case BoxTypeEnum.Red:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Red"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Asteroid:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Asteroid"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Police:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Police"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Drone:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Drone"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Magnet:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Magnet"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Bomb:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Bomb"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Clone:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Clone"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Teleportation:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Teleportation"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.Incubator:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Incubator"), boxObj.position, this.transform.rotation);
                    break;
                case BoxTypeEnum.ProVersion:
                    box = Instantiate<GameObject>(Resources.Load<GameObject>("Prefabs/Pro"), boxObj.position, this.transform.rotation);
                    break;
            }

            box.transform.SetParent(panel);
            box.transform.localScale = boxObj.localScale;

            // The pro box is returned without the BoxController setup that the other boxes go
            // through.
            if (type == BoxTypeEnum.ProVersion)
            {
                return box;
            }

            // The box is enabled as a game box, then its BoxController is destroyed so the row
            // keeps only the preview.
            var boxCtrl = box.gameObject.GetComponent(typeof(BoxController)) as BoxController;
            boxCtrl.isGameBox = true;
            boxCtrl.Enable(true);
            Destroy(boxCtrl);

            return box;
        }

        void SetColors()
        {
            var header = this.transform.Find("Panel header");
            if (header != null)
            {
                header.GetComponent<Image>().color = ColorHelper.Singleton.Color2;
            }
        }

        private SearchSetting GetSearchSetting()
        {
            var searchPanel = pnlInput.Find("InputField");
            var searchSetting = new SearchSetting();
            // Reads the visible text of the input field, and the literal "Search..." is treated as
            // an empty search.
            searchSetting.SearchTerm = searchPanel.Find("Text").GetComponent<Text>().text;
            if (searchSetting.SearchTerm.Equals("Search...", StringComparison.InvariantCultureIgnoreCase))
            {
                searchSetting.SearchTerm = string.Empty;
            }

            var sortLabel = pnlInput.Find("Sort Dropdown");
            // The sort label maps "Newest" to CreatedDate and "Downloads" to TotalDownloads; any
            // other label is sent as it stands.
            searchSetting.OrderBy = sortLabel.Find("Label").GetComponent<Text>().text;
            if (searchSetting.OrderBy != null)
            {
                if (searchSetting.OrderBy.Equals("Newest", StringComparison.InvariantCultureIgnoreCase))
                {
                    searchSetting.OrderBy = "CreatedDate";
                }
                else if (searchSetting.OrderBy.Equals("Downloads", StringComparison.InvariantCultureIgnoreCase))
                {
                    searchSetting.OrderBy = "TotalDownloads";
                }
            }

            searchSetting.Solved = solvedFilter.isOn;

            // The page size is fixed at 25; PageIndex is not set here, and callers that page set
            // it themselves.
            searchSetting.PageSize = PageSize.TwentyFive;

            return searchSetting;
        }

        private void ClearStoreScrollContent()
        {
            // Walks backwards because DestroyImmediate removes each child at once, and counting
            // forward would skip every other child.
            for (int i = this.scrollContent.childCount - 1; i >= 0; i--)
            {
                GameObject.DestroyImmediate(this.scrollContent.GetChild(i).gameObject);
            }
        }

        private void ClearScrollContent()
        {
            // Destroy is deferred to the end of the frame, so the loop does not change the child
            // list while it iterates, but the old rows still exist until then.
            foreach (Transform child in scrollContent)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Adds the "no items" placeholder without calling SetActive, so it shows only if the
        /// prefab is active.
        /// </summary>
        private void InstantiateNoItem()
        {
            GameObject newItem = GameObject.Instantiate(emptyItem);
            newItem.transform.SetParent(gridLayout.transform);
            newItem.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        public void CollapseOthers()
        {
            // Stops after the first row whose CollapseItem returns true.
            var items = gridLayout.GetComponentsInChildren<ScrollItemController>();

            foreach (var item in items)
            {
                if (item.CollapseItem())
                {
                    break;
                }
            }
        }

        public bool AreAllCollapsed()
        {
            // Returns false as soon as any row reports itself expanded; an empty list counts as
            // all collapsed.
            var items = gridLayout.GetComponentsInChildren<ScrollItemController>();

            foreach (var item in items)
            {
                if (item.IsExpanded())
                {
                    return false;
                }
            }

            return true;
        }

        void onPuzzleDelete()
        {
            // Adds the empty placeholder once at most one row remains under gridLayout; with two
            // rows counted nothing is added.
            if (this.gridLayout.GetComponentsInChildren<ScrollItemController>().Count() <= 1)
            {
                InstantiateNoItem();
            }
        }

        public void SetAllOwned()
        {
            // Marks every store row as owned, and container rows also mark their purple box.
            foreach (var item in items)
            {
                item.GetComponent<ScrollItemController>().SetOwned(true);

                if (item.name.Contains("Container"))
                {
                    item.GetComponent<ScrollItemController>().SetPurpleBoxOwned(true);
                }
            }
        }
    }
}
