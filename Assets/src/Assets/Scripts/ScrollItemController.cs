/*
 * Drives one row of a puzzle or store list inside a scroll view. It expands and collapses its
 * detail panel, starts puzzle or tutorial loads, fetches and shows puzzle stats, deletes puzzles,
 * starts purchases and builds a share message. Awake measures the row heights and, in Search and
 * Edit, wires the row button to ItemToggle. Start hooks the stat and delete provider callbacks
 * only in Edit. Expansion state lives in _height and the expanded panel's active flag, and the
 * parent DynamicScrollViewController collapses other rows and resizes the content after each
 * change. Requests that show the shared spinner rely on their callbacks to hide it.
 */
using Assets.Scripts;
using Assets.Scripts.Providers;
using Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// The list controller or scene sets the public fields. ItemToggle needs _index, _spacing,
    /// scrollContent and dynamicScrollView set before it runs.
    /// </summary>
    public class ScrollItemController : MonoBehaviour
    {
        /// <summary>
        /// _puzzle, _puzzleRank and _isSolved are handed together to dynamicScrollView.LoadGame
        /// when the puzzle is played.
        /// </summary>
        public Puzzle _puzzle;
        public decimal _puzzleRank;
        public Image RankFillColor;
        public Text statsBtnText;
        public Image screenshot;
        public bool _isSolved;
        public string _userName;
        public Text name;
        public RectTransform expandItemRT;
        /// <summary>
        /// Gap between rows. GetHeight and the ItemToggle scroll offset both add it.
        /// </summary>
        public float _spacing;
        public DynamicScrollViewController dynamicScrollView;
        public RectTransform scrollContent;
        /// <summary>
        /// Row position in the list, used to compute the scroll offset when the row expands.
        /// </summary>
        public int _index;
        public GameObject stats;
        public string itemName;

        /// <summary>
        /// Current row height. It starts at the collapsed height, grows by _heightExpand on expand
        /// and shrinks by the same amount on collapse.
        /// </summary>
        float _height;
        float _originalHeight;
        /// <summary>
        /// Height of expandItemRT, or 0 when that field is unassigned.
        /// </summary>
        float _heightExpand;
        GameObject _expandPanel;
        float scrollAreaHeight;
        public PurchaseHelper purchaseHelper;

        PuzzleStatProvider provider;
        PuzzleProvider puzzleProvider;

        /// <summary>
        /// Set while a stat request is pending so StatsClick does not send a second one. The stat
        /// callback clears it.
        /// </summary>
        bool isFetching;

        /// <summary>
        /// True only while ItemToggle runs, so any CollapseItem call on this row during the
        /// expansion returns false.
        /// </summary>
        bool _keepOpen = false;
        /// <summary>
        /// PurchaseClick does nothing unless this is true.
        /// </summary>
        public bool _enabled;

        public GameObject ownedIndicator;
        public GameObject ownedIndicaterForPurpleBox;
        /// <summary>
        /// When true, Awake does not attach ItemToggle to the button.
        /// </summary>
        public bool unregisterEvent;

        /// <summary>
        /// Raised after a server or local-file delete of this row's puzzle.
        /// </summary>
        public event onPuzzleDelete onPuzzleDeleteEvent;

        void Awake()
        {
            // The collapsed height is read once, so later layout changes to the row do not update
            // _originalHeight.
            _height = _originalHeight = GetComponent<RectTransform>().rect.height;

            if (expandItemRT != null)
            {
                _heightExpand = expandItemRT.rect.height;
            }

            //Adding it from controller, if it's added in the scene then it'll fire it twice.
            if (!unregisterEvent)
            {
                // In other scenes the button gets no listener here.
                if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Search || GameHelper.Singleton.LoadedScene == SceneTypeEnum.Edit)
                {
                    GetComponent<Button>().onClick.AddListener(ItemToggle);
                }
            }


            // The child is found by the exact name Expanded Panel. ItemToggle and CollapseItem
            // dereference _expandPanel, so rows that toggle need this child.
            Transform expandPanelTransform = transform.Find("Expanded Panel");
            if (expandPanelTransform != null)
            {
                _expandPanel = expandPanelTransform.gameObject;
            }

            scrollAreaHeight = this.transform.parent.parent.GetComponent<RectTransform>().rect.height;
            // Both providers must sit on the same GameObject. Start, StatsClick and RemoveClick
            // use them.
            provider = GetComponent<PuzzleStatProvider>();
            puzzleProvider = GetComponent<PuzzleProvider>();
        }

        /// <summary>
        /// Receives the id PurchaseClick built. PurchaseClick lowercases the Pro Version id, so it
        /// is compared to the ProVersion name case-insensitively and marks every row owned through
        /// the parent list. Any other id marks only this row, plus the purple-box badge when the
        /// object name contains Container.
        /// </summary>
        void OnPurchaseComplete(string productId)
        {
            Debug.Log("On purchase complete " + productId);
            SpinnerController.Hide();
            if (productId.Equals(BoxTypeEnum.ProVersion.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                GetComponentInParent<DynamicScrollViewController>().SetAllOwned();
            }
            else
            {
                SetOwned(true);
                if (gameObject.name.Contains("Container"))
                {
                    SetPurpleBoxOwned(true);
                }
            }
        }

        /// <summary>
        /// Callbacks are attached only in the Edit scene, so stat and delete results reach this row
        /// only there.
        /// </summary>
        void Start()
        {
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Edit)
            {
                provider.onGetPuzzleStatDetailCallback += OnGetPuzzleStatDetailFetched;
                puzzleProvider.onDeletePuzzleCallback += PuzzleProvider_onDeletePuzzleCallback;
            }
        }

        /// <summary>
        /// Toggles the owned badge and turns on its Canvas overrideSorting so it draws with its own
        /// sort order. The badge needs a Canvas component.
        /// </summary>
        public void SetOwned(bool enabled = true)
        {
            ownedIndicator.SetActive(enabled);
            ownedIndicator.GetComponent<Canvas>().overrideSorting = true;
        }

        /// <summary>
        /// Same as SetOwned, for the purple-box badge.
        /// </summary>
        public void SetPurpleBoxOwned(bool enable = true)
        {
            ownedIndicaterForPurpleBox.SetActive(enable);
            ownedIndicaterForPurpleBox.GetComponent<Canvas>().overrideSorting = true;
        }

        /// <summary>
        /// On success the row destroys its GameObject and raises the delete event. Unity's Destroy
        /// takes effect at the end of the frame, so the handlers still run. The server message is
        /// shown whether or not the delete succeeded.
        /// </summary>
        private void PuzzleProvider_onDeletePuzzleCallback(Response response)
        {
            SpinnerController.Hide();
            if (response.Success)
            {
                Destroy(this.gameObject);
                RaiseDeleteEvent();
            }
            MessageBoxController.Show(MessageBoxIds.DeletePuzzleCallback, response.Message, MsgBoxButtons.OK, (id, result) =>
            {
                MessageBoxController.Close();
            });
        }

        /// <summary>
        /// Fills Text children under stats that are found by fixed names, so renaming a child makes
        /// Find return null. The rank bar fills to rank/10 with negatives clamped to 0: a rank of
        /// 7.5 gives 0.75. Image.fillAmount clamps values above 1.
        /// </summary>
        void OnGetPuzzleStatDetailFetched(PuzzleStatDetail detail)
        {
            isFetching = false;
            Text pointsEarned = stats.transform.Find("Points").GetComponent<Text>();
            pointsEarned.text = detail.TotalEarned.ToString();

            Text difficulty = stats.transform.Find("Difficulty").GetComponent<Text>();
            difficulty.text = detail.Difficulty.ToString();

            Text solved = stats.transform.Find("Solved").GetComponent<Text>();
            solved.text = detail.Solved.ToString();

            Text rank = stats.transform.Find("Rank").Find("Rank").GetComponent<Text>();
            rank.text = detail.Rank.ToString();

            Text rating = stats.transform.Find("Rating").GetComponent<Text>();
            rating.text = detail.Rating.ToString();

            Text downloads = stats.transform.Find("Downloads").GetComponent<Text>();
            downloads.text =  detail.TotalDownloads.ToString();

            float rankFill = (float)detail.Rank;
            Image image = stats.transform.Find("RankDisplay").Find("FillColor").GetComponentInChildren<Image>();
            image.fillAmount = rankFill < 0 ? 0 : rankFill / 10;
        }

        void Update()
        {
            
        }

        /// <summary>
        /// Removes every button listener and the stat-callback subscription.
        /// </summary>
        void Destroy()
        {
            GetComponent<Button>().onClick.RemoveAllListeners();
            if (provider != null)
            {
                provider.onGetPuzzleStatDetailCallback -= OnGetPuzzleStatDetailFetched;
            }
        }

        void OnDestroy()
        {
            
        }

        /// <summary>
        /// The Text field named name hides Component.name, so transform.name supplies the
        /// GameObject's name. Other methods later read name.text as the puzzle, tutorial or product
        /// name.
        /// </summary>
        void OnEnable()
        {
            if(name != null)
            {
                name.text = transform.name;
            }
        }

        /// <summary>
        /// Compares the current height with the expansion height, not the collapsed one. With
        /// collapsed 80 and expansion 200, a collapsed row (80) gives false and an expanded row
        /// (280) gives true.
        /// </summary>
        public bool IsExpanded()
        {
            return _height > _heightExpand;
        }

        public float GetPosition()
        {
            return GetComponent<RectTransform>().anchoredPosition.y;
        }

        /// <summary>
        /// Collapses the row if it is open, otherwise expands it. Inertia is off during the change
        /// so the scroll rect does not keep gliding while the content is moved and resized.
        /// </summary>
        public void ItemToggle()
        {
            // CollapseItem returns true only when it closed an open panel, so false means the row
            // should expand.
            if (!CollapseItem())
            {
                // Holding _keepOpen through CollapseOthers keeps this row from being closed by its
                // own expansion.
                _keepOpen = true;
                ScrollRect scrollRect = scrollContent.parent.GetComponent<ScrollRect>();
                scrollRect.inertia = false;

                bool isAllCollapsed = dynamicScrollView.AreAllCollapsed();

                _height += _heightExpand;
                GetComponent<LayoutElement>().preferredHeight = _height;
                _expandPanel.gameObject.SetActive(true);

                // The offset is _index rows of collapsed height plus spacing: row 3 with spacing
                // 10 and height 80 gives y = 3 * 90 = 270.
                scrollContent.anchoredPosition = new Vector2(0, _index * (_spacing + _originalHeight));

                dynamicScrollView.CollapseOthers();

                // The content height is recomputed after other rows collapse, so it reflects the
                // final row sizes.
                dynamicScrollView.SetContentHeight();
                scrollRect.inertia = true;
                _keepOpen = false;
            }
        }

        /// <summary>
        /// Returns false while _keepOpen is set or the panel is already hidden. Otherwise it
        /// removes the same _heightExpand that ItemToggle added and resizes the content.
        /// </summary>
        public bool CollapseItem()
        {
            if(_keepOpen)
            {
                return false;
            }
            if (_expandPanel.active)
            {
                _height -= _heightExpand;
                GetComponent<LayoutElement>().preferredHeight = _height;
                _expandPanel.gameObject.SetActive(false);
                dynamicScrollView.SetContentHeight();
                return true;
            }

            return false;
        }

        public void LoadScreenshot(string puzzleData)
        {
            screenshot.GetComponent<ScreenshotController>().LoadScreenshot(puzzleData);
        }

        /// <summary>
        /// Outside Search it loads the game named by the row text. In Search, the first play ever
        /// offers the Container tutorial. Later plays offer the tutorial for the first special box
        /// type that the puzzle contains and that has no PlayerPrefs key yet. Each click shows at
        /// most one prompt, and the puzzle loads directly when no prompt is due.
        /// </summary>
        public void PlayClick()
        {
            if (GameHelper.Singleton.LoadedScene != SceneTypeEnum.Search)
            {
                StartCoroutine(LoadGameByName(name.text));
            }
            else
            {
                if(!PlayerPrefs.HasKey(BoxTypeEnum.Container.ToString()))
                {
                    // The key is written before the dialog opens, so the prompt is not repeated
                    // whatever the player answers.
                    PlayerPrefs.SetString(BoxTypeEnum.Container.ToString(), "viewed");
                    MessageBoxController.Show(MessageBoxIds.ViewTutorial,
                      MsgBoxButtons.OK_CANCEL,
                      (id, result) =>
                      {
                          // Yes switches LoadedScene to Tutorials before loading the tutorial by
                          // name. Any other answer plays the puzzle.
                          if (result == DialogResult.YES_OK)
                          {
                              GameHelper.Singleton.LoadedScene = SceneTypeEnum.Tutorials;
                              StartCoroutine(LoadGameByName(BoxTypeEnum.Container.ToString()));
                          }
                          else
                          {
                              StartCoroutine(LoadGame());
                          }
                      });
                }
                else
                {
                    Game game = Game.GetGame(_puzzle.Data);
                    // Grid, Container and the colored boxes never trigger a per-type tutorial
                    // prompt here.
                    List<BoxTypeEnum> ignoreBoxes = new List<BoxTypeEnum>() { BoxTypeEnum.Container, BoxTypeEnum.Grid, BoxTypeEnum.Green, BoxTypeEnum.Red, BoxTypeEnum.Blue, BoxTypeEnum.Yellow, BoxTypeEnum.Purple };
                    // GetValues returns members in value order, which here is declaration order,
                    // so Asteroid is checked before Teleportation and the first match wins.
                    foreach (BoxTypeEnum boxType in System.Enum.GetValues(typeof(BoxTypeEnum)))
                    {
                        if (ignoreBoxes.Contains(boxType))
                        {
                            continue;
                        }

                        if (!PlayerPrefs.HasKey(boxType.ToString()) && game.Contains(boxType))
                        {
                            PlayerPrefs.SetString(boxType.ToString(), "viewed");
                            MessageBoxController.Show(MessageBoxIds.ViewTutorialFor,
                              MsgBoxButtons.OK_CANCEL,
                              (id, result) =>
                              {
                                  if (result == DialogResult.YES_OK)
                                  {
                                      GameHelper.Singleton.LoadedScene = SceneTypeEnum.Tutorials;
                                      StartCoroutine(LoadGameByName(boxType.ToString()));
                                  }
                                  else
                                  {
                                      StartCoroutine(LoadGame());
                                  }
                              },
                              true,
                              boxType.ToString());
                            // Returning skips the direct LoadGame below, because the dialog
                            // callback starts the load instead.
                            return;
                        }
                    }
                    StartCoroutine(LoadGame());
                }
            }
        }

        /// <summary>
        /// Shows the spinner and waits Constants.Delay (0.5 s) before the list controller loads the
        /// puzzle, so frames render with the spinner before the load begins.
        /// </summary>
        public System.Collections.IEnumerator LoadGame()
        {
            SpinnerController.Show();
            yield return new WaitForSeconds(Constants.Delay);

            dynamicScrollView.LoadGame(_puzzle, _puzzleRank, _isSolved);
        }

        /// <summary>
        /// The parameter name shadows the Text field of the same name inside this coroutine.
        /// </summary>
        public System.Collections.IEnumerator LoadGameByName(string name)
        {
            SpinnerController.Show();
            yield return new WaitForSeconds(Constants.Delay);

            dynamicScrollView.LoadGame(name);
        }

        /// <summary>
        /// Loads by the row text at once, without the spinner or delay.
        /// </summary>
        public void EditClick()
        {
            dynamicScrollView.LoadGame(name.text);
        }
        
        /// <summary>
        /// Runs only when the row is enabled and no purchase is pending anywhere. The global flag
        /// is set before buying.
        /// </summary>
        public void PurchaseClick()
        {
            Debug.Log("Purchase clicked");
            if(_enabled && !GameHelper.Singleton.PurchaseInProgress)
            {
                SpinnerController.Show();
                GameHelper.Singleton.PurchaseInProgress = true;
                // Row text containing Pro Version gives proversion. Text containing Container
                // gives container. Any other text is used as the product id unchanged.
                string productid = name.text.Contains("Pro Version") ? BoxTypeEnum.ProVersion.ToString().ToLower() : name.text;

                if (productid.Contains("Container"))
                {
                    productid = "container";
                }
                
                purchaseHelper.BuyNonConsumable(productid, () =>
                {
                    OnPurchaseComplete(productid);
                });
            }
        }

        /// <summary>
        /// The button label tells which view is showing: Stats means the screenshot is visible.
        /// Switching to stats requests fresh details unless a request is still pending.
        /// </summary>
        public void StatsClick()
        {
            if (statsBtnText.text.Equals("Stats"))
            {
                statsBtnText.text = "Screenshot";
                screenshot.gameObject.SetActive(false);
                stats.SetActive(true);
                if (!isFetching)
                {
                    isFetching = true;
                    provider.GetPuzzleStatDetail(_puzzle.Id);
                }
            }
            else
            {
                statsBtnText.text = "Stats";
                screenshot.gameObject.SetActive(true);
                stats.SetActive(false);
            }
        }

        /// <summary>
        /// A null or empty filePath deletes on the server, and the provider callback removes the
        /// row. A path deletes the local file and removes the row at once. Cancel only closes the
        /// dialog.
        /// </summary>
        public void RemoveClick(string filePath = null)
        {
            MessageBoxController.DialogResultMethod onClick = (id, dialogResult) =>
            {
                if(dialogResult == DialogResult.YES_OK)
                {
                    if (string.IsNullOrEmpty(filePath))
                    {
                        SpinnerController.Show();
                        puzzleProvider.DeletePuzzle(_puzzle.Id);
                    }
                    else 
                    {
                        System.IO.File.Delete(filePath);
                        Destroy(this.gameObject);
                        RaiseDeleteEvent();
                    }
                }
                MessageBoxController.Close();
            };
            MessageBoxController.Show(MessageBoxIds.DeletePuzzleConfirm, MsgBoxButtons.OK_CANCEL, onClick);
        }
        

        /// <summary>
        /// In Search the message promotes someone else's puzzle credited to _userName. In other
        /// scenes it credits the current user. It opens as an sms: link with no recipient.
        /// </summary>
        public void ShareClick()
        {
            string searchTextLine = GameHelper.Singleton.LoadedScene == SceneTypeEnum.Search ? "Try solving this challenging puzzle." : "I challenge you to solve my puzzle.";
            string createdBy = GameHelper.Singleton.LoadedScene == SceneTypeEnum.Search ? _userName : GameHelper.Singleton.UserName;
            string message = string.Format("{0} Search for \"{1}\" by {2} in\nRIDDLE OF PANDORA\niOS: {3}\nAndroid: {4}",
                searchTextLine,
                name.text,
                createdBy,
                GameHelper.Singleton.GameUrlOnIOS,
                GameHelper.Singleton.GameUrlOnAndroid);

            // With an empty recipient the URI starts with sms:?body= followed by the escaped
            // message.
            string uri = string.Format("sms:{0}?body={1}", string.Empty, MyEscapeURL(message));
            Application.OpenURL(uri);
        }

        /// <summary>
        /// The viewed key is written only if missing, and the tutorial is then loaded by the row
        /// text.
        /// </summary>
        public void TutorialClick()
        {
            if (!PlayerPrefs.HasKey(name.text))
            {
                PlayerPrefs.SetString(name.text, "viewed");
            }
            StartCoroutine(LoadGameByName(name.text));
        }

        /// <summary>
        /// Layout height of the row including its gap, e.g. 80 + 10 = 90.
        /// </summary>
        public float GetHeight()
        {
            return _height + _spacing;
        }

        /// <summary>
        /// RemoveAllListeners clears only listeners added at runtime. Listeners set in the
        /// Inspector stay attached.
        /// </summary>
        public void ChangeListenerToEditClick()
        {
            Button button = GetComponent<Button>();
            button.onClick.RemoveListener(ItemToggle);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(EditClick);
        }

        public void ChangeListenerToPurchaseClick()
        {
            Button button = GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(PurchaseClick);
        }

        string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        void SetColors()
        {
            GetComponent<Image>().color = ColorHelper.Singleton.Color3;
            GameObject collapsedPanel = transform.Find("Collapsed Panel").gameObject;
            collapsedPanel.GetComponent<Image>().color = ColorHelper.Singleton.Color3;
            foreach(Text text in collapsedPanel.transform.GetComponentsInChildren<Text>())
            {
                text.color = ColorHelper.Singleton.TextColor;
            }

            // GetComponentsInChildren includes the panel's own Image, so the instance-id filter
            // keeps it at the Color3 set above.
            foreach (Image image in collapsedPanel.transform.GetComponentsInChildren<Image>().Where(x => x.gameObject.GetInstanceID() != collapsedPanel.gameObject.GetInstanceID()))
            {
                image.color = ColorHelper.Singleton.Color5;
            }

            if(_expandPanel != null)
            {
                _expandPanel.GetComponent<Image>().color = ColorHelper.Singleton.MainColor;
                Transform statsPanelTransform = collapsedPanel.transform.Find("Stats Panel");
                if(statsPanelTransform != null)
                {
                    foreach (Text text in statsPanelTransform.transform.GetComponentsInChildren<Text>())
                    {
                        text.color = ColorHelper.Singleton.TextColor;
                    }
                    foreach (Image image in statsPanelTransform.transform.GetComponentsInChildren<Image>())
                    {
                        image.color = ColorHelper.Singleton.Color2;
                        foreach (Text text in image.transform.parent.transform.GetComponentsInChildren<Text>())
                        {
                            text.color = ColorHelper.Singleton.TextColor;
                        }
                    }
                }
            }

            Transform headerPanel = transform.Find("Panel header");
            if (headerPanel != null)
            {
                headerPanel.GetComponent<Image>().color = ColorHelper.Singleton.MainColor;
            }
        }

        /// <summary>
        /// The event is null when nothing subscribed, so it is invoked only after the check.
        /// </summary>
        void RaiseDeleteEvent()
        {
            if(onPuzzleDeleteEvent != null)
            {
                onPuzzleDeleteEvent();
            }
        }

        public delegate void onPuzzleDelete();
    }
}
