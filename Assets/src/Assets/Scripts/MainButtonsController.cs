/*
 * Drives a collapsible main-menu panel and switches between sibling scene GameObjects by turning
 * one on and all the others off. Most button handlers raise OnSceneChange when a handler is
 * subscribed and let it decide the switch. With no subscriber, each handler sets
 * GameHelper.Singleton.LoadedScene, enlarges its button, calls TurnAllScenesOff, and then
 * activates its own scene. CollapseButtonClick flips GameHelper.Singleton.MainPanelExpanded and
 * uses LoadedScene to choose which buttons to show; TurnAllScenesOff calls back into it to close
 * an open panel. Start must run before ShowButtonPanel or HideButtonPanel, because it captures the
 * resting panel position and the menu animator they rely on.
 */
using System.Collections.Generic;
using Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class MainButtonsController : MonoBehaviour
    {
        public RectTransform collapseButtonRect;
        public RectTransform buttonPanel;
        public GameObject homeButton;
        public GameObject playButton;
        public GameObject createButton;
        public GameObject editButton;
        public GameObject statsButton;
        public GameObject storeButton;
        public GameObject tutorialButton;
        public GameObject soundButton;
        public GameObject collapseButton;
        public GameObject introScene;
        public GameObject searchScene;
        public GameObject gameCreateScene;
        public GameObject gameTutorialScene;
        public GameObject gamePlayScene;
        public GameObject gameTestScene;
        public GameObject tutorialScene;
        public GameObject editScene;
        public GameObject storeScene;
        public GameObject statsScene;
        public GameObject loginScene;
        public GameObject registerScene;
        public GameObject profileScene;
        public GameObject headerGameObject;
        public Image header;
        public Image main;
        public Sprite soundOn;
        public Sprite soundOff;
        public GameObject overlay;
        public GameObject hologram;
        public GameObject introIcons;
        public GameObject panelInput;
        public Image mainPanelImage;
        public GameObject earnedBoxes;
        public Text numberOfEarnedBoxes;
        /// <summary>
        /// Labels under the menu icons. CollapseButtonClick hides them once its click counter
        /// passes 3, and it reads IconTexts[0], so the list must not be empty when that happens.
        /// </summary>
        public List<GameObject> IconTexts;
        public GameObject MainButtonsOverlay;

        /// <summary>
        /// Anchored position of buttonPanel, captured in Start. HideButtonPanel treats any other
        /// position as meaning the panel is currently slid out.
        /// </summary>
        private Vector2 defaultPosition;

        public GameObject Info;
        /// <summary>
        /// Animator on the hologram's first child, restarted from time 0 each time the hologram is
        /// shown.
        /// </summary>
        private Animator anim;
        /// <summary>
        /// Animator on the collapse button. Its "menuIcon" bool is set true when the panel slides
        /// out and false when it slides back.
        /// </summary>
        private Animator animateMenu;

        public GameObject pl_prefab;
        /// <summary>
        /// The one background instance this class tracks. CreatePlexusBackground destroys it before
        /// creating the next, so this field never refers to more than one live copy.
        /// </summary>
        private GameObject plexus;
        private IntroController introController;

        /// <summary>
        /// Takes the target scene and whether the switch should also close an expanded menu panel.
        /// </summary>
        public delegate void CanChangeScene(SceneTypeEnum newScene, bool collapseButtonClick);

        /// <summary>
        /// When any handler is subscribed, the handlers that check this event only raise it. They
        /// leave LoadedScene, button scaling and scene activation to the subscriber.
        /// </summary>
        public event CanChangeScene OnSceneChange;


        // Use this for initialization
        void Start()
        {
            // Colors are applied before anything else so the first frame already uses the
            // ColorHelper palette.
            SetColors();

            // Restores a saved mute state at startup: the sound button shows the muted sprite and
            // music is muted.
            if (GameHelper.Singleton.SoundMute)
            {
                this.soundButton.GetComponent<Image>().sprite = soundOff;
                AudioHelper.Singleton.MuteMusic(true);
            }

            // Save the original position so we can slide in and out
            defaultPosition = buttonPanel.anchoredPosition;

            // Requires the hologram to have at least one child that carries an Animator.
            anim = hologram.transform.GetChild(0).GetComponent<Animator>();
            animateMenu = this.collapseButton.GetComponent<Animator>();

            introController = introScene.GetComponent<IntroController>();
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void SetColors()
        {
            header.color = ColorHelper.Singleton.Color2;
            main.color = ColorHelper.Singleton.Color2;

            collapseButton.GetComponent<Image>().color = ColorHelper.Singleton.TextColor;
            playButton.GetComponent<Image>().color = ColorHelper.Singleton.Color5;
            statsButton.GetComponent<Image>().color = ColorHelper.Singleton.Color5;

            // Input panel stuff
            panelInput.GetComponent<Image>().color = ColorHelper.Singleton.Color2;

            // The input field is optional and guarded by a null check, but once it exists, its
            // "Text", "Go Button Background" and "Go Button" children are looked up without checks
            // and must be present.
            Transform inputField = panelInput.transform.Find("InputField");
            if (inputField != null)
            {
                inputField.GetComponent<Image>().color = ColorHelper.Singleton.TextColor;
                inputField.Find("Text")
                    .GetComponent<Text>()
                    .color = ColorHelper.Singleton.Color2;

                Transform goButton = inputField
                    .Find("Go Button Background")
                    .Find("Go Button");

                goButton.GetComponent<Image>()
                    .color = ColorHelper.Singleton.Color3;

                goButton.Find("Text")
                    .GetComponent<Text>()
                    .color = ColorHelper.Singleton.TextColor;
            }

            // "Sort Dropdown" is not null-checked, so panelInput must contain it.
            Transform sortDropdown = panelInput.transform.Find("Sort Dropdown");
            // GetComponentsInChildren without an argument also returns components on the dropdown
            // itself but skips inactive children, so only objects that are active now get
            // recolored.
            Text[] textsInDropdown = sortDropdown
                                        .GetComponentsInChildren<Text>();

            foreach (Text text in textsInDropdown)
                text.color = ColorHelper.Singleton.TextColor;

            Image[] imagesInDropdown = sortDropdown
                                            .GetComponentsInChildren<Image>();

            foreach (Image image in imagesInDropdown)
                image.color = ColorHelper.Singleton.TextColor;
        }

        /// <summary>
        /// Toggles the menu. The collapse branch hides the panel, overlay and hologram. The expand
        /// branch either shows the intro hologram or slides out the button panel. Every path except
        /// the login redirect ends by flipping MainPanelExpanded.
        /// </summary>
        public void CollapseButtonClick()
        {
            // Do not proceed if we are tweening existing tween
            if (LeanTween.isTweening(collapseButtonRect.gameObject) || GameHelper.Singleton.MsgBox ||
                GameHelper.Singleton.GameInAction)
            {
                return;
            }
            // "IconsTexts" counts clicks. The first click stores 1 and later clicks add 1 until
            // the value reaches 4. On the fifth click, 4 > 3 holds, so the labels are hidden from
            // then on.
            if (PlayerPrefs.HasKey("IconsTexts"))
            {
                if (PlayerPrefs.GetInt("IconsTexts") > 3)
                {
                    // The first label's active state stands in for the whole list.
                    if (IconTexts[0].activeSelf)
                    {
                        foreach (GameObject textGo in IconTexts)
                        {
                            textGo.SetActive(false);
                        }
                    }
                }
                else
                {
                    PlayerPrefs.SetInt("IconsTexts", PlayerPrefs.GetInt("IconsTexts") + 1);
                }
            }
            else
            {
                PlayerPrefs.SetInt("IconsTexts", 1);
            }

            // Leaving the credits returns to the intro
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Credits)
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Intro;
                Info.SetActive(false);
            }

            // Panel is open, so close it. Turning off raycastTarget and fillCenter lets clicks
            // pass through the main panel image again.
            if (GameHelper.Singleton.MainPanelExpanded)
            {
                mainPanelImage.raycastTarget = false;
                mainPanelImage.fillCenter = false;

                HideButtonPanel();
                MainButtonsOverlay.SetActive(false);

                overlay.SetActive(false);
                hologram.SetActive(false);
                introIcons.SetActive(false);
            }
            else
            {

                // On the intro screen, the hologram takes the place of the sliding panel.
                if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Intro)
                {
                    // A guest is sent to the login scene instead. The early return skips the flip,
                    // so MainPanelExpanded stays false. Passing false to TurnAllScenesOff keeps it
                    // from calling back into this method.
                    if (!GameHelper.Singleton.IsLoggedIn)
                    {
                        GameHelper.Singleton.LoadedScene = SceneTypeEnum.Login;
                        this.TurnAllScenesOff(false);
                        this.loginScene.SetActive(true);
                        return;
                    }

                    // If the hologram is already showing, this click reveals the intro icons.
                    // Otherwise it shows the overlay and hologram and restarts the animation at
                    // normalized time 0.
                    if (hologram.activeSelf)
                    {
                        introIcons.SetActive(true);
                    }
                    else
                    {
                        overlay.SetActive(true);
                        hologram.SetActive(true);
                        anim.Play("HologramAnimation", -1, 0f);
                    }
                }

                // Shows the expanded menu panel
                else
                {
                    MainButtonsOverlay.SetActive(true);
                    mainPanelImage.raycastTarget = true;
                    mainPanelImage.fillCenter = true;
                }
                // Every button is reset to scale 1 and shown. The switch then hides the button
                // that leads to the current scene; for example, with LoadedScene set to Stats only
                // statsButton is hidden. Scenes that are not listed keep all seven buttons.
                ResetAllButtons();

                createButton.SetActive(true);
                editButton.SetActive(true);
                soundButton.SetActive(true);
                playButton.SetActive(true);
                tutorialButton.SetActive(true);
                statsButton.SetActive(true);
                storeButton.SetActive(true);

                switch (GameHelper.Singleton.LoadedScene)
                {
                    case SceneTypeEnum.Register:
                    case SceneTypeEnum.Credits:
                    case SceneTypeEnum.UnitTests:
                        this.soundButton.SetActive(false);
                        break;
                    case SceneTypeEnum.Login:
                    case SceneTypeEnum.Create:
                        this.createButton.SetActive(false);
                        break;
                    case SceneTypeEnum.Edit:
                        this.editButton.SetActive(false);
                        break;
                    case SceneTypeEnum.Play:
                    case SceneTypeEnum.PlayTutorial:
                    case SceneTypeEnum.Search:
                    case SceneTypeEnum.TestUnitTest:
                        this.playButton.SetActive(false);
                        break;
                    case SceneTypeEnum.Stats:
                        this.statsButton.SetActive(false);
                        break;
                    case SceneTypeEnum.Store:
                        this.storeButton.SetActive(false);
                        break;
                    case SceneTypeEnum.Tutorials:
                        this.tutorialButton.SetActive(false);
                        break;
                }

                // The panel slides out for every scene except Intro, where the hologram branch
                // above handles the display.
                if (GameHelper.Singleton.LoadedScene != SceneTypeEnum.Intro)
                {
                    ShowButtonPanel();
                }

            }

            // Flip indicator
            GameHelper.Singleton.MainPanelExpanded = !GameHelper.Singleton.MainPanelExpanded;
        }

        /// <summary>
        /// Moves both rects down over 0.5 seconds. The panel travels its height plus
        /// HeightOffsetForCanvas, and the collapse button travels the height alone. For example,
        /// with height 300 and offset 20, the panel drops 320 and the button drops 300. There is no
        /// position guard here, so callers must only call this while the panel is hidden.
        /// </summary>
        public void ShowButtonPanel()
        {
            LeanTween.move(buttonPanel, buttonPanel.anchoredPosition - new Vector2(0, buttonPanel.rect.height + GameHelper.Singleton.HeightOffsetForCanvas), 0.5f);
            LeanTween.move(collapseButtonRect, collapseButtonRect.anchoredPosition - new Vector2(0, buttonPanel.rect.height), 0.5f);
            animateMenu.SetBool("menuIcon", true);
        }

        public void HideButtonPanel()
        {
            // Skips the move when the panel is already at rest, so a repeated hide cannot push it
            // above defaultPosition. Slide-up distances match ShowButtonPanel, so the panel
            // returns exactly only if the height and offset have not changed in between.
            if (defaultPosition != buttonPanel.anchoredPosition)
            {
                LeanTween.move(buttonPanel, buttonPanel.anchoredPosition + new Vector2(0, buttonPanel.rect.height + GameHelper.Singleton.HeightOffsetForCanvas), 0.5f);
                LeanTween.move(collapseButtonRect, collapseButtonRect.anchoredPosition + new Vector2(0, buttonPanel.rect.height), 0.5f);
                animateMenu.SetBool("menuIcon", false);
            }
        }

        /// <summary>
        /// SetHeader runs only when the header is made visible, after it has been activated.
        /// </summary>
        public void ViewHeader(bool visible)
        {
            headerGameObject.SetActive(visible);
            if(visible)
            {
                headerGameObject.GetComponent<HeaderTitle>().SetHeader();
            }            
        }

        public void ViewPanelInput(bool visible)
        {
            this.panelInput.SetActive(visible);
        }

        public void ViewHeaderImage(bool enable)
        {
            this.header.enabled = enable;
        }

        /// <summary>
        /// In the fallback path, LoadedScene is set to Intro before TurnAllScenesOff runs. As a
        /// result, that call does not re-enable the collapse button hidden here, and a nested
        /// CollapseButtonClick takes its collapse branch.
        /// </summary>
        public void HomeButtonClick()
        {
            // allow the calling layer to make the decision on the scene change
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Intro, true);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Intro;
                // A scale of 1.2 marks the active button. ResetAllButtons restores scale 1 the
                // next time the panel opens.
                homeButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                collapseButton.SetActive(false);

                this.TurnAllScenesOff(true);
                this.introScene.SetActive(true);

                // no search to see while in here    
                ViewPanelInput(false);
            }
        }

        /// <summary>
        /// Search is the only scene switch here that leaves the input panel visible. Its background
        /// is parented under the search scene.
        /// </summary>
        public void SearchButtonClick(bool collapseButtonClick = true)
        {
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Search, collapseButtonClick);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Search;
                playButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(collapseButtonClick);
                this.searchScene.SetActive(true);
                ViewPanelInput(true);
                CreatePlexusBackground(searchScene);
            }
        }

        /// <summary>
        /// Opens the named puzzle and asks for the menu panel to close.
        /// </summary>
        public void CreateButtonClick(string puzzleName)
        {
            this.CreateButtonClick(puzzleName, true);
        }

        /// <summary>
        /// Opens a new puzzle named "new" without closing the menu panel.
        /// </summary>
        public void CreateButtonClick()
        {
            this.CreateButtonClick("new", false);
        }

        /// <summary>
        /// True only when the "ConfirmedContinue" key is 0 or absent (GetInt then returns 0) and
        /// the player is not registered.
        /// </summary>
        private bool ShouldShowProfilePageForGuest()
        {
            return PlayerPrefs.GetInt("ConfirmedContinue") == 0 && !GameHelper.Singleton.IsRegistered;
        }

        /// <summary>
        /// The event carries no puzzle name, so puzzleName reaches GameCreateController.Enable only
        /// in the fallback path. The scene is activated before Enable is called on it.
        /// </summary>
        public void CreateButtonClick(string puzzleName, bool collapseButtonClick)
        {
            // allow the calling layer to make the decision on the scene change
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Create, collapseButtonClick);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Create;
                createButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(collapseButtonClick);
                this.gameCreateScene.SetActive(true);
                this.gameCreateScene.GetComponent<GameCreateController>().Enable(puzzleName);
                this.ViewPanelInput(false);
            }
        }

        /// <summary>
        /// Raises the event with collapse set to false. The fallback path highlights the create
        /// button and passes puzzleName to the tutorial controller.
        /// </summary>
        public void PlayTutorialButtonClick(string puzzleName)
        {
            // allow the calling layer to make the decision on the scene change
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.PlayTutorial, false);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.PlayTutorial;
                createButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(false);
                this.gameTutorialScene.SetActive(true);
                this.gameTutorialScene.GetComponent<GameTutorialController>().Enable(puzzleName);
                this.ViewPanelInput(false);
            }
        }

        /// <summary>
        /// Always switches directly without checking OnSceneChange, and never closes the panel.
        /// LoadedScene is set to Create, so the menu then treats this scene like the create scene
        /// and hides the create button.
        /// </summary>
        public void TestButtonClick(string puzzleName)
        {
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.Create;
            createButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            this.TurnAllScenesOff(false);
            this.ViewPanelInput(false);
            this.gameTestScene.SetActive(true);
            this.gameTestScene.GetComponent<GameTestController>().Enable(puzzleName);
        }

        /// <summary>
        /// Always switches directly and highlights no button. It passes the puzzle, points and
        /// solved flag to GamePlayController.Enable once the scene is active.
        /// </summary>
        public void PlayButtonClick(Entities.Puzzle puzzle, decimal points, bool isSolved)
        {
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.Play;

            this.TurnAllScenesOff(false);
            this.ViewPanelInput(false);
            this.gamePlayScene.SetActive(true);
            this.gamePlayScene.GetComponent<GamePlayController>().Enable(puzzle, points, isSolved);
        }

        /// <summary>
        /// Like the other fallback paths, this sets LoadedScene before TurnAllScenesOff so the
        /// collapse button and any nested collapse see the new scene.
        /// </summary>
        public void EditButtonClick(bool collapseButtonClick = true)
        {
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Edit, collapseButtonClick);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Edit;
                editButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(collapseButtonClick);
                this.editScene.SetActive(true);
                this.ViewPanelInput(false);

                CreatePlexusBackground(editScene);

            }
        }

        /// <summary>
        /// Takes no collapse parameter, so both the event and the fallback always ask for the panel
        /// to close.
        /// </summary>
        public void StatsButtonClick()
        {
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Stats, true);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Stats;
                statsButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(true);
                this.statsScene.SetActive(true);
                this.ViewPanelInput(false);

                CreatePlexusBackground(statsScene);
            }
        }

        /// <summary>
        /// Same pattern as EditButtonClick: either raise the event or switch directly and rebuild
        /// the background under the store scene.
        /// </summary>
        public void StoreButtonClick(bool collapseButtonClick = true)
        {
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Store, collapseButtonClick);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Store;
                storeButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(collapseButtonClick);
                this.storeScene.SetActive(true);
                this.ViewPanelInput(false);

                CreatePlexusBackground(storeScene);
            }
        }

        /// <summary>
        /// Same pattern, targeting the tutorials list scene rather than the playable tutorial
        /// scene.
        /// </summary>
        public void TutorialsButtonClick(bool collapseButtonClick = true)
        {
            if (OnSceneChange != null)
            {
                OnSceneChange(SceneTypeEnum.Tutorials, collapseButtonClick);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Tutorials;
                tutorialButton.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                this.TurnAllScenesOff(collapseButtonClick);
                this.tutorialScene.SetActive(true);
                this.ViewPanelInput(false);

                CreatePlexusBackground(tutorialScene);
            }
        }

        /// <summary>
        /// Flips the stored mute flag and swaps the button sprite to match the new state.
        /// </summary>
        public void SoundButtonClick()
        {
            // Toggle sound
            if (GameHelper.Singleton.SoundMute)
            {
                GameHelper.Singleton.SoundMute = false;
                this.soundButton.GetComponent<Image>().sprite = soundOn;
            }
            else
            {
                GameHelper.Singleton.SoundMute = true;
                this.soundButton.GetComponent<Image>().sprite = soundOff;
            }
        }

        /// <summary>
        /// Shows the badge with the given count. Any int is displayed as-is, including zero.
        /// </summary>
        public void SetEarnedBoxesNotification(int numOfEarnedBoxes)
        {
            this.earnedBoxes.SetActive(true);
            this.numberOfEarnedBoxes.text = numOfEarnedBoxes.ToString();
        }

        /// <summary>
        /// Empties the count text before hiding the badge.
        /// </summary>
        public void ClearEarnedBoxesNotification()
        {
            this.numberOfEarnedBoxes.text = string.Empty;
            this.earnedBoxes.SetActive(false);
        }

        /// <summary>
        /// Every scene field except profileScene must be assigned, since only that one is
        /// null-checked. Callers must set LoadedScene first, because it decides whether the
        /// collapse button is shown.
        /// </summary>
        private void TurnAllScenesOff(bool collapseButtonClick = true)
        {
            introScene.SetActive(false);
            loginScene.SetActive(false);
            if (profileScene != null)
            {
                profileScene.SetActive(false);
            }
            registerScene.SetActive(false);

            gameCreateScene.SetActive(false);
            gameTutorialScene.SetActive(false);
            gamePlayScene.SetActive(false);
            gameTestScene.SetActive(false);
            searchScene.SetActive(false);
            editScene.SetActive(false);
            tutorialScene.SetActive(false);
            storeScene.SetActive(false);
            statsScene.SetActive(false);

            ViewHeader(false);
            ViewHeaderImage(false);
            Info.SetActive(false);

            if (GameHelper.Singleton.LoadedScene != SceneTypeEnum.Intro)
                collapseButton.SetActive(true);

            // Closes an expanded panel through CollapseButtonClick, which flips MainPanelExpanded
            // back to false. If that method's guard returns early (during a tween, message box or
            // running game), the panel stays expanded.
            if (collapseButtonClick && GameHelper.Singleton.MainPanelExpanded)
            {
                CollapseButtonClick();
            }

        }

        /// <summary>
        /// Restores all eight menu buttons to scale 1, undoing the 1.2 highlight. The collapse
        /// button is not included.
        /// </summary>
        private void ResetAllButtons()
        {
            // Back to default scale
            homeButton.transform.localScale = new Vector3(1, 1, 1);
            createButton.transform.localScale = new Vector3(1, 1, 1);
            editButton.transform.localScale = new Vector3(1, 1, 1);
            soundButton.transform.localScale = new Vector3(1, 1, 1);
            playButton.transform.localScale = new Vector3(1, 1, 1);
            tutorialButton.transform.localScale = new Vector3(1, 1, 1);
            statsButton.transform.localScale = new Vector3(1, 1, 1);
            storeButton.transform.localScale = new Vector3(1, 1, 1);
        }

        /// <summary>
        /// Replaces the background: Object.Destroy removes the old instance at the end of the
        /// frame. Because SetParent is called with false, the spawn position (0, 0, 2000) becomes
        /// the local position under the parent scene.
        /// </summary>
        private void CreatePlexusBackground(GameObject parent)
        {
            if (plexus != null)
            {
                Object.Destroy(plexus);
            }
            plexus = Object.Instantiate(pl_prefab, new Vector3(0, 0, 2000), Quaternion.identity);
            plexus.transform.SetParent(parent.transform, false);
        }
    }
}
