// The console player's scene: does the game engine's part of building the scene that the editor would
// hold, in code. Just what the scripts look up or bind: their public fields, the children they find, the
// components they get, and the persistent button listeners and clip events that the inspector would set.
// Art is blank. This file holds the helpers, the camera, the persistent objects and the menu; the screens
// are in the other Scene.*.cs files.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Providers;
using Assets.Scripts.Providers.Account;
using Assets.Scripts.Providers.User;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public partial class Scene
    {
        /// <summary>
        /// These references let one builder reach objects made by another. Wire sets the menu's
        /// screens from them once everything exists.
        /// </summary>
        public GameObject Canvas, Providers, MainButtons, Loading, Intro, LoginScreen, RegisterScreen, ProfileScreen,
            SearchScreen, EditScreen, StatsScreen, StoreScreen, TutorialsScreen, CreateScreen, TutorialScreen, PlayScreen, TestScreen;
        public Rest Rest;
        public MainButtonsController Menu;
        public ItemProvider ItemProvider;
        public PurchaseHelper PurchaseHelper;
        public GameObject Hologram, IntroIcons, Info, Overlay, CollapseButton, PanelInput, EarnedBoxes;

        /// <summary>Builds the whole scene with lifecycle held back, then lets loading end.</summary>
        public static Scene Load()
        {
            // The order matters. BuildCore creates Rest, Providers, the Canvas and every screen
            // root that later steps attach to. BuildGames must run before BuildLists, because the
            // puzzle rows read BoxPrefabs. Wire goes last because it needs every screen. EndLoad
            // runs only after all of these have finished.
            Engine.BeginLoad();
            var scene = new Scene();
            scene.BuildCore();
            scene.BuildAccount();
            scene.BuildGames();
            scene.BuildLists();
            scene.BuildPrefabs();
            scene.Wire();
            Engine.EndLoad();
            return scene;
        }

        #region Helpers
        public static GameObject Obj(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps the local position and scale it was
            // created with. A null parent leaves the object at the root of the scene.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            // Activation is set last, after parenting. An inactive object stays inactive even if
            // its parent is active.
            go.SetActive(active);
            return go;
        }

        public static GameObject Ui(string name, GameObject parent, bool active = true)
        {
            var go = Obj(name, parent, active);
            // Every UI helper goes through this method, so each UI object has a RectTransform.
            // That is what the casts of .transform to RectTransform rely on.
            go.AddComponent<RectTransform>();
            return go;
        }

        public static Text Label(string name, GameObject parent, string text = "", bool active = true)
        {
            // The label text defaults to an empty string. Callers that bind a Text field fill it
            // in at run time.
            var t = Ui(name, parent, active).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Img(string name, GameObject parent, bool active = true) => Ui(name, parent, active).AddComponent<Image>();

        /// <summary>An input field with its "Text" child showing the text and a "Placeholder".</summary>
        public static InputField Field(string name, GameObject parent, bool active = true)
        {
            // Placeholder is created before Text, so Text is child 1. textComponent is pointed at
            // Text, not at Placeholder.
            var go = Ui(name, parent, active);
            go.AddComponent<Image>();
            var field = go.AddComponent<InputField>();
            Label("Placeholder", go);
            field.textComponent = Label("Text", go);
            return field;
        }

        /// <summary>A button; the method, when given, is its persistent listener on the target.</summary>
        public static Button Btn(string name, GameObject parent, Component target = null, string method = null, object argument = null, bool active = true)
        {
            var go = Ui(name, parent, active);
            // The Image is added before the Button, so GetComponent<Image> on a button finds its
            // graphic.
            go.AddComponent<Image>();
            var b = go.AddComponent<Button>();
            // When no method is given, no listener is added and target is not used. Those buttons
            // get listeners later or are only found by name.
            if (method != null) b.onClick.AddPersistentListener(target, method, argument);
            return b;
        }

        /// <summary>An animator with its clips: (name, length, events of (time, method, int argument or null)).</summary>
        public static Animator Anim(GameObject go, params (string name, float length, (float time, string method, int? arg)[] events)[] clips)
        {
            var a = go.AddComponent<Animator>();
            // A clip with null events gets an empty list. Calling Anim with no clips, as for
            // CollapseButton, gives an animator with an empty clip array.
            a.runtimeAnimatorController.animationClips = clips.Select(c => new AnimationClip
            {
                name = c.name, length = c.length,
                events = (c.events ?? new (float, string, int?)[0]).Select(e => new AnimationEvent { time = e.time, functionName = e.method, intParameter = e.arg }).ToList()
            }).ToArray();
            return a;
        }

        /// <summary>The canvas is the screen's size; a UI object at this height is above its top edge, out of sight.</summary>
        public const float OffScreen = 1100;

        /// <summary>
        /// Every sprite is a blank one that carries only its name, so art is told apart only by
        /// name.
        /// </summary>
        public static Sprite Art(string name) => new Sprite { name = name };

        /// <summary>
        /// Registers the object under its Resources path and returns the same object, so calls can
        /// be chained, as in Prefab(...).AddComponent.
        /// </summary>
        public static GameObject Prefab(string path, GameObject go) { Resources.Add(path, go); return go; }
        #endregion

        void BuildCore()
        {
            var camera = Obj("Main Camera");
            // The "MainCamera" tag is the one Unity's Camera.main looks for.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>().orthographicSize = 5;
            // An orthographic camera placed at z = -10 looks down the z axis at the sprites at z =
            // 0.
            camera.transform.position = new Vector3(0, 0, -10);

            Obj("GameInit").AddComponent<GameInit>();
            var audio = Obj("AudioHelper");
            audio.AddComponent<AudioSource>();
            audio.AddComponent<AudioHelper>();
            var colors = Obj("ColorHelper").AddComponent<ColorHelper>();
            colors.MainColor = new Color(0.05f, 0.05f, 0.2f);
            colors.TextColor = Color.white;
            colors.Color2 = new Color(0.1f, 0.2f, 0.4f);
            colors.Color3 = new Color(0.2f, 0.6f, 0.9f);
            colors.Color4 = new Color(0.9f, 0.6f, 0.2f);
            colors.Color5 = new Color(0.3f, 0.3f, 0.6f);

            // A single Rest object is shared by every provider, list and row that is given one.
            Rest = Obj("Rest").AddComponent<Rest>();
            Providers = Obj("Providers");
            // Each provider type is added once to the shared Providers object.
            foreach (var type in new[] { typeof(PuzzleProvider), typeof(UserProvider), typeof(PuzzleStatProvider), typeof(PuzzleRateProvider),
                typeof(ItemProvider), typeof(UserStatsProvider), typeof(PurchaseProvider), typeof(PromocodeProvider), typeof(VersionInfoProvider) })
            {
                var provider = Providers.AddComponent(type);
                // Reflection sets a public field named "Rest" or "rest" when the type declares
                // one. GetField returns null for a type without the field, and ?. then skips the
                // assignment.
                type.GetField("Rest")?.SetValue(provider, Rest);
                type.GetField("rest")?.SetValue(provider, Rest);
            }
            ItemProvider = Providers.GetComponent<ItemProvider>();
            Obj("ApplicationEvents").AddComponent<ApplicationEvents>().Rest = Rest;
            PurchaseHelper = Obj("PurchaseHelper").AddComponent<PurchaseHelper>();
            // PurchaseHelper uses the PurchaseProvider on Providers, so that provider must be
            // added earlier in the loop above.
            PurchaseHelper.purchaseProvider = Providers.GetComponent<PurchaseProvider>();

            Canvas = Ui("Canvas", null);
            Canvas.AddComponent<Canvas>();
            Obj("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

            // Loading is the only screen that starts active, and every other screen waits to be
            // switched on. The four game screens are made with Obj, so they have no RectTransform
            // and no Canvas parent.
            Loading = Ui("Loading", Canvas);
            Intro = Ui("Intro", Canvas, false);
            LoginScreen = Ui("Login", Canvas, false);
            RegisterScreen = Ui("Register", Canvas, false);
            ProfileScreen = Ui("MyProfile", Canvas, false);
            SearchScreen = Ui("Search", Canvas, false);
            EditScreen = Ui("Edit", Canvas, false);
            StatsScreen = Ui("Stats", Canvas, false);
            StoreScreen = Ui("Store", Canvas, false);
            TutorialsScreen = Ui("Tutorials", Canvas, false);
            CreateScreen = Obj("GameCreate", null, false);
            TutorialScreen = Obj("GameTutorial", null, false);
            PlayScreen = Obj("GamePlay", null, false);
            TestScreen = Obj("GameTest", null, false);

            // BuildMenu must run first, because BuildLoadingAndIntro reads Menu, CollapseButton
            // and Overlay.
            BuildMenu();
            BuildLoadingAndIntro();
        }

        void BuildMenu()
        {
            MainButtons = Ui("MainButtons", Canvas);
            // The MainButtons tag lets scripts find the menu by tag.
            MainButtons.tag = "MainButtons";
            Menu = MainButtons.AddComponent<MainButtonsController>();
            var header = Ui("Header", MainButtons, false);
            Label("Title", header);
            header.AddComponent<HeaderTitle>();
            Menu.headerGameObject = header;
            Menu.header = Img("HeaderImage", MainButtons);
            // The same Image serves as both main and mainPanelImage.
            Menu.main = Img("Main", MainButtons);
            Menu.mainPanelImage = Menu.main;
            var panel = Ui("ButtonPanel", MainButtons);
            Menu.buttonPanel = (RectTransform)panel.transform;
            Menu.buttonPanel.sizeDelta = new Vector2(1080, 200);
            // The button bar starts at OffScreen, so it is hidden above the top of the screen
            // until the menu moves it.
            Menu.buttonPanel.anchoredPosition = new Vector2(0, OffScreen);
            Menu.homeButton = Btn("Home", panel, Menu, "HomeButtonClick").gameObject;
            // Each menu button passes a fixed argument. Play, EditPuzzles, Shop and Lessons pass
            // true, Create passes the string "new", and the rest pass none.
            Menu.playButton = Btn("Play", panel, Menu, "SearchButtonClick", true).gameObject;
            Menu.createButton = Btn("Create", panel, Menu, "CreateButtonClick", "new").gameObject;
            Menu.editButton = Btn("EditPuzzles", panel, Menu, "EditButtonClick", true).gameObject;
            Menu.statsButton = Btn("Leaderboard", panel, Menu, "StatsButtonClick").gameObject;
            Menu.storeButton = Btn("Shop", panel, Menu, "StoreButtonClick", true).gameObject;
            Menu.tutorialButton = Btn("Lessons", panel, Menu, "TutorialsButtonClick", true).gameObject;
            Menu.soundButton = Btn("Sound", panel, Menu, "SoundButtonClick").gameObject;
            Menu.soundOn = Art("soundOn");
            Menu.soundOff = Art("soundOff");
            Menu.soundButton.GetComponent<Image>().sprite = Menu.soundOn;
            Menu.IconTexts = new List<GameObject> { Label("PlayText", panel, "Play").gameObject, Label("CreateText", panel, "Create").gameObject };
            // The collapse button starts inactive and gets an animator with no clips.
            CollapseButton = Btn("Menu", MainButtons, Menu, "CollapseButtonClick", null, false).gameObject;
            Anim(CollapseButton);
            Menu.collapseButton = CollapseButton;
            Menu.collapseButtonRect = (RectTransform)CollapseButton.transform;
            Menu.MainButtonsOverlay = Ui("MainButtonsOverlay", MainButtons, false);
            Overlay = Ui("Overlay", Canvas, false);
            Menu.overlay = Overlay;
            EarnedBoxes = Img("EarnedBoxes", MainButtons, false).gameObject;
            Menu.earnedBoxes = EarnedBoxes;
            Menu.numberOfEarnedBoxes = Label("Count", EarnedBoxes);

            // PanelInput holds the search field. BuildLists looks up its "Go Button" child by path
            // and adds the Solved toggle to it.
            PanelInput = Img("PanelInput", MainButtons, false).gameObject;
            Menu.panelInput = PanelInput;
            var search = Field("InputField", PanelInput);
            var goBackground = Ui("Go Button Background", search.gameObject);
            Label("Text", Btn("Go Button", goBackground).gameObject, "Go");
            var sort = Ui("Sort Dropdown", PanelInput);
            Label("Label", sort, "Newest");
            // The Plexus object becomes an asset through Engine.Asset, not a Resources prefab.
            Menu.pl_prefab = Engine.Asset(Obj("Plexus"));
        }

        void BuildLoadingAndIntro()
        {
            var preload = Loading.AddComponent<PreLoadAnimation>();
            var loadingRetention = Loading.AddComponent<RetentionDisplayer>();
            preload.loadingScene = Loading;
            preload.introScene = Intro;
            preload.terrestialObject = Obj("Planet", Loading);
            Anim(preload.terrestialObject);
            preload.warpSpeedInner = Obj("WarpInner", Loading).AddComponent<ParticleSystem>();
            preload.warpSpeedOuter = Obj("WarpOuter", Loading).AddComponent<ParticleSystem>();
            // The Loading clip lasts 1.5 seconds and fires ModifyParticleSystem at 0.5 seconds,
            // SetTerrestialObjectsLoad at 1 second and LoadIntroLevel at 1.5 seconds, on the
            // Loading object's components.
            Anim(Loading, ("Loading", 1.5f, new (float, string, int?)[] { (0.5f, "ModifyParticleSystem", null), (1f, "SetTerrestialObjectsLoad", null), (1.5f, "LoadIntroLevel", null) }));

            var intro = Intro.AddComponent<IntroController>();
            Intro.AddComponent<RetentionDisplayer>();
            // Hologram, IntroIcons and Info are children of the Canvas, not of Intro, and start
            // inactive.
            Hologram = Ui("Hologram", Canvas, false);
            var holoAnimation = Ui("HologramAnimation", Hologram);
            var holo = holoAnimation.AddComponent<HologramController>();
            IntroIcons = Ui("IntroIcons", Canvas, false);
            Info = Ui("Info", Canvas, false);
            Label("Credits", Info, "Credits");
            // StartIconAnimation fires at the end of the 1-second hologram clip.
            Anim(holoAnimation, ("HologramAnimation", 1f, new (float, string, int?)[] { (1f, "StartIconAnimation", null) }));
            holo.Info = Info;
            holo.introIcons = IntroIcons;
            // The menu and the intro controller hold references to the same Hologram, IntroIcons,
            // Info and Intro objects.
            Menu.hologram = Hologram;
            Menu.introIcons = IntroIcons;
            Menu.Info = Info;
            Menu.introScene = Intro;

            intro.Info = Info;
            intro.CollapseButton = CollapseButton;
            intro.overlay = Overlay;
            intro.hologram = Hologram;
            intro.introIcons = IntroIcons;
            intro.introScene = Intro;
            // The intro's menu button calls the same CollapseButtonClick on Menu as the collapse
            // button does.
            intro.menuButton = Btn("MenuButton", Intro, Menu, "CollapseButtonClick").gameObject;
            intro.loginButton = Btn("LoginButton", Intro, intro, "LoginClick").gameObject;
            Btn("CreditsButton", Intro, intro, "CreditsClick");
            intro.notificationIcon = Img("Notification", Intro, false).gameObject;
            intro.notificationText = Label("Text", intro.notificationIcon);
            intro.myProfileSprite = Art("myProfile");
            intro.loginSprite = Art("login");
            intro.itemProvider = ItemProvider;
            intro.mainButtonsController = Menu;
            intro.Login = LoginScreen;
            intro.myProfileScene = ProfileScreen;

            // The intro icons repeat the menu bar's listeners and arguments but are not stored on
            // Menu.
            Btn("Play", IntroIcons, Menu, "SearchButtonClick", true);
            Btn("Create", IntroIcons, Menu, "CreateButtonClick", "new");
            Btn("EditPuzzles", IntroIcons, Menu, "EditButtonClick", true);
            Btn("Leaderboard", IntroIcons, Menu, "StatsButtonClick");
            Btn("Shop", IntroIcons, Menu, "StoreButtonClick", true);
            Btn("Lessons", IntroIcons, Menu, "TutorialsButtonClick", true);
        }

        /// <summary>The screens that the menu switches between, set once every screen is built.</summary>
        void Wire()
        {
            // These screens are set here, after all of them exist, not in BuildMenu. This keeps
            // the assignments in one place once every screen is built.
            Menu.searchScene = SearchScreen;
            Menu.gameCreateScene = CreateScreen;
            Menu.gameTutorialScene = TutorialScreen;
            Menu.gamePlayScene = PlayScreen;
            Menu.gameTestScene = TestScreen;
            Menu.tutorialScene = TutorialsScreen;
            Menu.editScene = EditScreen;
            Menu.storeScene = StoreScreen;
            Menu.statsScene = StatsScreen;
            Menu.loginScene = LoginScreen;
            Menu.registerScene = RegisterScreen;
            Menu.profileScene = ProfileScreen;
        }
    }

}
