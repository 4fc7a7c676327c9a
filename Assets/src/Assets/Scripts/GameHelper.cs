using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using Entities;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Helper class for the Game
    /// </summary>
    public class GameHelper
    {
        #region data members

        // The singleton.
        static GameHelper _singleton;

        #endregion data members

        #region ctor

        /// <summary>
        /// Private constructor.
        /// </summary>
        private GameHelper()
        { }

        /// <summary>
        /// For implementing the singleton pattern.
        /// </summary>
        public static GameHelper Singleton
        {
            get
            {
                // Created lazily on first access. All callers share this one instance for the rest
                // of the session.
                if (_singleton == null)
                {
                    _singleton = new GameHelper();
                }
                return _singleton;
            }
        }

        #endregion ctor

        #region properties

        /// <summary>
        /// Gets and sets sound mute
        /// </summary>
        public bool SoundMute
        {
            // PlayerPrefs.GetInt returns 0 for a missing key, so sound is unmuted until the player
            // changes it.
            get { return Convert.ToBoolean(PlayerPrefs.GetInt("SoundMute")); }
            set
            {
                PlayerPrefs.SetInt("SoundMute", Convert.ToInt32(value));
                // Besides saving the choice, this mutes or unmutes the music at once, so
                // AudioHelper.Singleton must already exist.
                AudioHelper.Singleton.MuteMusic(value);
            }
        }

        /// <summary>
        /// The type of selected box.
        /// </summary>
        public BoxTypeEnum SelectedBox { get; set; }

        /// <summary>
        /// The type of button that's been pressed.
        /// </summary>
        public ButtonTypeEnum SelectedButton { get; set; }

        /// <summary>
        /// Scene type.
        /// </summary>
        public SceneTypeEnum LoadedScene { get; set; }

        /// <summary>
        /// The scene the player was just on prior.
        /// </summary>
        public SceneTypeEnum PreviousScene { get; set; }

        /// <summary>
        /// Left lower corner.
        /// </summary>
        public Vector2 LeftLowerCorner { get; set; }

        /// <summary>
        /// Right upper corner.
        /// </summary>
        public Vector2 RightUpperCorner { get; set; }

        public int Rows
        {
            get { return 8; }
        }

        public int Columns
        {
            get { return 7; }
        }

        /// <summary>
        /// Start of the grid
        /// </summary>
        public float GridStartX
        {
            // Left margin that centres the grid, measured from the left edge rather than in world
            // coordinates. Example: ScreenWidth 10, CellWidth 1.2, 7 columns gives (10 - 8.4) / 2
            // = 0.8.
            get { return (ScreenWidth - CellWidth*Columns)/2; }
        }

        /// <summary>
        /// Screen width.
        /// </summary>
        public float ScreenWidth
        {
            // World-space extents from the two corners. These stay zero until LeftLowerCorner and
            // RightUpperCorner are set.
            get { return RightUpperCorner.x - LeftLowerCorner.x; }
        }

        /// <summary>
        /// Screen height.
        /// </summary>
        public float ScreenHeight
        {
            get { return RightUpperCorner.y - LeftLowerCorner.y; }
        }

        /// <summary>
        /// Width of each cell in the grid.
        /// </summary>
        public float CellWidth { get; set; }

        /// <summary>
        /// Spacing between cells.
        /// </summary>
        public float CellSpacing { get; set; }

        /// <summary>
        /// Spacing between tools.
        /// </summary>
        public float ToolsSpacing { get; set; }

        /// <summary>
        /// Scaling value for box prefab in toolboxes
        /// </summary>
        public float ToolBoxScaling { get { return 0.7f; } }

        /// <summary>
        /// The current tool page.
        /// </summary>
        public int CurrentToolPage { get; set; }

        /// <summary>
        /// Total number of tool pages.
        /// </summary>
        public int TotalToolPages { get; set; }

        /// <summary>
        /// Whether in process of moving a box.
        /// </summary>
        public bool MovingBox { get; set; }

        /// <summary>
        /// Whether in process of teleporting.
        /// </summary>
        public bool Teleporting { get; set; }

        /// <summary>
        /// Whether in process of transfer.
        /// </summary>
        public bool InTransfer { get; set; }

        /// <summary>
        /// Whether in process of popping.
        /// </summary>
        public bool Popping { get; set; }

        /// <summary>
        /// True while any of these five animations runs. Scrolling and MsgBox are not counted here.
        /// </summary>
        public bool GameInAction
        {
            get { return MovingBox || Teleporting || InTransfer || Cloning || Popping; }
        }

        /// <summary>
        /// Whether in process of cloning.
        /// </summary>
        public bool Cloning { get; set; }

        /// <summary>
        /// Whether in process of scrolling
        /// </summary>
        public bool Scrolling { get; set; }

        /// <summary>
        /// Is true when a modal dialog box is opened.
        /// </summary>
        public bool MsgBox { get; set; }

        /// <summary>
        /// Whether the Gameplay panel is expanded
        /// </summary>
        public bool MainPanelExpanded { get; set; }

        /// <summary>
        /// pop box animation
        /// </summary>
        public bool Pop { get; set; }

        public bool BoxFlewAway { get; set; }

        public bool GlassBoxBroke { get; set; }

        public float BoxScale { get; set; }

        public bool IsLoggedIn { get; set; }

        public bool IsConnectionWorking { get; set; }

        public bool RefetchPuzzles { get; set; }

        public bool IsRegistered { get; set; }

        public int? UserId { get; set; }

        public bool PurchaseInProgress { get; set; }

        /// <summary>
        /// Game's version (for patching)
        /// </summary>
        public int Version { get { return 1; } }

        public bool IsBackground { get; set; }

        /// <summary>
        /// Gets the currect screen's aspect (W/H)
        /// </summary>
        public float ScreenAspect { get { return (Screen.width + 0.0f) / Screen.height; } }

        /// <summary>
        /// Checks whether screen adjustment is needed
        /// </summary>
        public bool NeedsScreenAdjustment
        {
            get
            {
                // Example: 1080x2340 gives 0.46, so it needs adjustment; 1080x1920 gives 0.56, so
                // it does not.
                return ScreenAspect < 0.47;
            }
        }

        /// <summary>
        /// Offset height for moving objects on screens with high aspect
        /// This value is needed for having grid screen-independent
        /// </summary>
        public float HeightOffset
        {
            get
            {
                // This offset and HeightOffsetForCanvas switch together on NeedsScreenAdjustment,
                // one in world units and one in canvas units.
                if (NeedsScreenAdjustment)
                    return 0.66f;

                return 0;
            }
        }

        public float HeightOffsetForCanvas
        {
            get
            {
                if (NeedsScreenAdjustment)
                    return 135;

                return 0;
            }
        }

        public string PuzzlePath
        {
            get
            {
                // The root data path is used without a user or in the Play scene. Otherwise a
                // per-user folder is used, and this getter creates it on first read.
                if (UserId == null || Singleton.LoadedScene == SceneTypeEnum.Play) {
                    return Application.persistentDataPath;
                }

                var path = System.IO.Path.Combine(Application.persistentDataPath, UserId.ToString());

                if (!System.IO.Directory.Exists(path)) {
                    System.IO.Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        public string DeviceType
        {
            get
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    return "Android";
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return "iOS";
                }
                
                // Every platform other than Android and iPhone reports "Editor", desktop builds
                // included.
                return "Editor";
            }
        }

        #endregion properties

        #region history

        /// <summary>
        /// Holds one entry per PuzzleId. A repeat attempt only overwrites Solved on the first
        /// stored entry, and its other fields are kept.
        /// </summary>
        public List<PuzzleStat> AttemptedPuzzles = new List<PuzzleStat>();

        public void AddPuzzleAttempt(PuzzleStat attempt)
        {
          var result = AttemptedPuzzles.FirstOrDefault(x => x.PuzzleId == attempt.PuzzleId);
            if (result == null) {
              AttemptedPuzzles.Add(attempt);
            } else {
              result.Solved = attempt.Solved;
            }
        }

        /// <summary>
        /// Exactly one of the two callbacks runs after the list is updated, so neither may be null.
        /// </summary>
        public void AddPuzzleAttempt(PuzzleStat attempt, Action actionToTakeWhenNone, Action actionToTakeWhenThere)
        {
            var result = AttemptedPuzzles.FirstOrDefault(x => x.PuzzleId == attempt.PuzzleId);
            if (result == null)
            {
                AttemptedPuzzles.Add(attempt);
                actionToTakeWhenNone();
            }
            else
            {
                result.Solved = attempt.Solved;
                actionToTakeWhenThere();
            }
        }
        #endregion puzzle history
        
        #region user profile

        /// <summary>
        /// Clears login state, attempt history and per-user prefs. SoundMute and EnableHints are
        /// kept.
        /// </summary>
        public void ResetUser()
        {
            IsLoggedIn = false;
            IsRegistered = false;
            this.AttemptedPuzzles = new List<PuzzleStat>();
            PlayerPrefs.DeleteKey("ConfirmedContinue");
            PlayerPrefs.DeleteKey("EarnedBoxes");
            PlayerPrefs.DeleteKey("TutorialScene");
            UserId = null;
        }

        #endregion user profile

        #region earned boxes

        /// <summary>
        /// Stored as comma-separated enum names, e.g. "ProVersion". Each read builds a new list, so
        /// changes must be assigned back through the setter. An unknown name makes Enum.Parse
        /// throw.
        /// </summary>
        public List<BoxTypeEnum> EarnedBoxes
        {
            get
            {
                var earnedBoxes = new List<BoxTypeEnum>();

                var earnedBoxesString = PlayerPrefs.GetString("EarnedBoxes");

                if (!string.IsNullOrEmpty(earnedBoxesString))
                {
                    earnedBoxes = earnedBoxesString.Split(',').ToList().ConvertAll(x => (BoxTypeEnum) Enum.Parse(typeof (BoxTypeEnum), x));

                }
                return earnedBoxes;
            }
            set
            {
                var earnedBoxesString = value.ConvertAll(x => x.ToString());

                PlayerPrefs.SetString("EarnedBoxes", string.Join(",", earnedBoxesString.ToArray()));
            }
        }

        /// <summary>
        /// Returns earned items that are not yet stored in EarnedBoxes, and does not store them. It
        /// returns empty when there are no items, or when any item has the lower-cased ProVersion
        /// name. Names parse case-insensitively, and an unknown one throws.
        /// </summary>
        public static List<BoxTypeEnum> CheckForNewEarnedBox(IEnumerable<UserItem> items)
        {
            var newEarnedBoxes = new List<BoxTypeEnum>();
            Debug.Log("Fetched users items");
            if (items.Any())
            {
                if (!items.Any(x => x.Name == BoxTypeEnum.ProVersion.ToString().ToLower()))
                {
                    foreach (var item in items)
                    {
                        var type = (BoxTypeEnum) Enum.Parse(typeof (BoxTypeEnum), item.Name, true);
                        // EarnedBoxes re-reads and re-parses PlayerPrefs on every iteration.
                        if (item.AcquiredVia == AcquiredVia.Points && !Singleton.EarnedBoxes.Contains(type))
                        {
                            newEarnedBoxes.Add((BoxTypeEnum) Enum.Parse(typeof (BoxTypeEnum), item.Name, true));
                        }
                    }
                }
            }

            return newEarnedBoxes;
        }

        #endregion

        #region share

        public string GameUrlOnIOS { get { return "share.example/ios"; } }
        public string GameUrlOnAndroid { get { return "share.example/android"; } }

        public string UserName { get; set; }

        /// <summary>
        /// Only the key's presence counts, not its value. Unsetting deletes the key.
        /// </summary>
        public bool TutorialSceneHasBeenSeen
        {
            get
            {
                if (PlayerPrefs.HasKey("TutorialScene"))
                    return true;

                return false;
            }
            set
            {
                if (value) {
                    PlayerPrefs.SetInt("TutorialScene", 1);
                } else {
                    PlayerPrefs.DeleteKey("TutorialScene");
                }
            }
        }

        /// <summary>
        /// Hints are off until the key is written, since presence alone enables them.
        /// </summary>
        public bool EnableHints
        {
            get {
                if (PlayerPrefs.HasKey("EnableHints")) {
                    return true;
                }

                return false;
            }
            set {
                if (value) {
                    PlayerPrefs.SetInt("EnableHints", 1);
                } else {
                    PlayerPrefs.DeleteKey("EnableHints");
                }
            }
        }
        #endregion share
    }
}
