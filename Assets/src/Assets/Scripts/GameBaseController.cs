/*
 * Base MonoBehaviour that builds, edits, saves and reloads a puzzle board of box GameObjects, with
 * subclasses filling in the lifecycle through the abstract *Internal hooks. Awake loads the box
 * and background prefabs, finds the UI controllers and providers, and creates the empty grid.
 * OnEnable then clears the scene and starts a fresh Game. Boxes are spawned by PlaceBox, which
 * wires their drag, delete, teleportation and clone events back into this class. Regular boxes are
 * kept in _gameBoxTable by row and column, while teleportation boxes sit in a separate list.
 * SaveGame and LoadGameData turn the board into GameMove snapshots, keyed by move number, inside a
 * Game serialized as XML, and the scene-change handler compares the board with the saved file to
 * decide whether to ask before leaving.
 */
using Assets.Scripts.Providers;
using Assets.Scripts.Providers.User;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// Parent class for both GamePlayController and GameCreateController since
    /// both contain very similar logic
    /// </summary>
    public abstract class GameBaseController : MonoBehaviour
    {
        /// <summary>
        /// Box prefabs in load order; PlaceBox uses the first prefab whose BoxController.Type
        /// matches the requested type.
        /// </summary>
        protected System.Collections.Generic.List<GameObject> _boxes;

        //UI
        protected MainButtonsController _mainButtonsController;
        /// <summary>
        /// Found on the "Moves" child in Awake and kept in step with _currentMove by MovesDecrement
        /// and LoadGameData.
        /// </summary>
        internal MovesController _movesController;

        //Background
        internal System.Collections.Generic.List<GameObject> _backgrounds;

        //Box arrays
        internal System.Collections.Generic.List<GameObject> _teleportationBoxes;

        //Current game
        internal Game _currentGame;

        //Puzzle vars
        internal BoxTable _gameBoxTable;
        /// <summary>
        /// Optional second grid that OnBoxDragEnd uses only as a drop target; when it is null, no
        /// grid-cell drop can match.
        /// </summary>
        protected BoxTable _gridTable;
        /// <summary>
        /// Name of the loaded puzzle; null or empty selects the default save file puzzle_game.xml.
        /// </summary>
        protected string _puzzleName;
        protected int _moves;
        protected int _currentMove;
        /// <summary>
        /// Set when leaving the scene should open a confirmation dialog; cleared on disable and
        /// again once the user confirms.
        /// </summary>
        protected bool _firstMoveMade;
        /// <summary>
        /// Target scene kept across the dialog, because ChangeScene runs later from the dialog
        /// callback.
        /// </summary>
        protected SceneTypeEnum _newScene;

        //Misc flags
        protected bool _doNotReloadBg;

        //Providers
        protected PuzzleProvider puzzleProvider;
        protected UserProvider userProvider;
        protected PuzzleStatProvider puzzleStatProvider;
        protected PuzzleRateProvider rateProvider;
        protected ItemProvider itemProvider;

        /// <summary>
        /// Unity runs Awake before OnEnable, so everything that OnEnable and ClearGameScene touch
        /// (_gameBoxTable, _teleportationBoxes, _mainButtonsController) must be created here.
        /// </summary>
        private void Awake()
        {
            _boxes = new System.Collections.Generic.List<GameObject>();
            _boxes.Add(Resources.Load("Prefabs/Blue", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Green", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Yellow", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Red", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Purple", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Incubator", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Asteroid", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Drone", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Police", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Magnet", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Bomb", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Clone", typeof(GameObject)) as GameObject);
            _boxes.Add(Resources.Load("Prefabs/Teleportation", typeof(GameObject)) as GameObject);

            //Find components
            _mainButtonsController = GameObject.FindWithTag("MainButtons").GetComponent<MainButtonsController>();
            // "Moves" must be a direct child of this object; otherwise Find returns null and the
            // GetComponent call throws.
            _movesController = transform.Find("Moves").GetComponent<MovesController>();

            //Providers
            var providers = GameObject.Find("Providers").gameObject;
            // All five providers must be components of the single object named "Providers".
            puzzleProvider = providers.GetComponent<PuzzleProvider>();
            userProvider = providers.GetComponent<UserProvider>();
            puzzleStatProvider = providers.GetComponent<PuzzleStatProvider>();
            rateProvider = providers.GetComponent<PuzzleRateProvider>();
            itemProvider = providers.GetComponent<ItemProvider>();

            // No backgrounds for create
            if (GameHelper.Singleton.LoadedScene != SceneTypeEnum.Create)
            {
                //Backgrounds
                _backgrounds = new System.Collections.Generic.List<GameObject>();
                // List order defines Game.BackgroundIndex: 0 is Serenity, 1 is Moon and 2 is
                // JungleStorm. In the Create scene _backgrounds stays null, so code that touches
                // it checks the scene first.
                _backgrounds.Add(Resources.Load("Prefabs/Backgrounds/Background_Serenity", typeof(GameObject)) as GameObject);
                _backgrounds.Add(Resources.Load("Prefabs/Backgrounds/Background_Moon", typeof(GameObject)) as GameObject);
                _backgrounds.Add(Resources.Load("Prefabs/Backgrounds/Background_JungleStorm", typeof(GameObject)) as GameObject);
            }

            // Starting total, replaced when LoadGameData loads a full game with currentMove 0.
            _movesController.SetTotalMoves(3);

            //Puzzle grids
            _gameBoxTable = new BoxTable(GameHelper.Singleton.Rows, GameHelper.Singleton.Columns);
            _teleportationBoxes = new System.Collections.Generic.List<GameObject>();

            // Subclass setup runs last, after every shared field above exists.
            AwakeInternal();
        }

        private void Start()
        {
            StartInternal();
        }

        /// <summary>
        /// Each activation resets the camera to an unrotated orthographic size of 5, clears the
        /// selected tool, destroys any boxes left from a previous session and starts a new empty
        /// Game before the subclass hook runs; the spinner is hidden only after OnEnableInternal
        /// has finished.
        /// </summary>
        private void OnEnable()
        {
            Camera.main.orthographicSize = 5;
            Camera.main.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

            GameHelper.Singleton.SelectedButton = ButtonTypeEnum.None;

            _mainButtonsController.ViewHeader(true);

            ClearGameScene();

            _currentGame = new Game();

            MessageBoxController.Close();

            OnEnableInternal();

            SpinnerController.Hide();
        }

        private void OnDisable()
        {
            // Detaches the scene-change handler so a disabled controller does not react to button
            // presses; the handler also detaches itself before it changes scene.
            _mainButtonsController.OnSceneChange -= GameController_OnSceneChange;

            OnDisableInternal();
            // Reset after the subclass hook so the next activation starts with no pending leave
            // confirmation.
            _firstMoveMade = false;
        }

        private void Update()
        {
            UpdateInternal();
        }

        #region Abstract internal methods

        protected abstract void AwakeInternal();

        protected abstract void StartInternal();

        protected abstract void OnEnableInternal();

        protected abstract void OnDisableInternal();

        protected abstract void UpdateInternal();

        #endregion Abstract internal methods

        #region Helper methods

        /// <summary>
        /// Has the (id, button) shape that MessageBoxController.Show expects for its callback; it
        /// ignores which button was pressed and only deselects the tool and closes the box.
        /// </summary>
        protected void MessageBoxOKResponse(MessageBoxIds id, DialogResult btn)
        {
            GameHelper.Singleton.SelectedButton = ButtonTypeEnum.None;
            MessageBoxController.Close();
        }

        #endregion Helper methods

        #region Begin getters and setters

        /// <summary>
        /// The base only records the name; overrides decide when to load it.
        /// </summary>
        public virtual void Enable(string puzzleName)
        {
            _puzzleName = puzzleName;
        }

        /// <summary>
        /// The base only stores the new count as the current move; overrides may react to it as
        /// well.
        /// </summary>
        public virtual void MovesIncremented(int moves)
        {
            _currentMove = moves;
        }

        #endregion

        /// <summary>
        /// Adds box GameObject to the scene
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="type"></param>
        /// <param name="isCracked"></param>
        protected void PlaceBox(int row, int column, BoxTypeEnum type, Arrow moveArrow = Arrow.None, bool isCracked = false)
        {
            // Centre of the cell on the x axis: grid origin plus half a cell plus one cell per
            // column. With LeftLowerCorner.x -3, GridStartX 0.5, CellWidth 1 and column 2, x = -3
            // + 0.5 + 0.5 + 2 = 0.
            float x = GameHelper.Singleton.LeftLowerCorner.x +
                    GameHelper.Singleton.GridStartX +
                    (GameHelper.Singleton.CellWidth / 2) +
                    (column * GameHelper.Singleton.CellWidth);
            // Rows start two cells above the lower corner, then add the spacing and half the
            // height offset. With LeftLowerCorner.y -5, CellWidth 1, row 0, CellSpacing 0.1 and
            // HeightOffset 0.4, y = -5 + 2 + 0 + 0.1 + 0.2 = -2.7.
            float y = GameHelper.Singleton.LeftLowerCorner.y +
                      (GameHelper.Singleton.CellWidth * 2) +
                      (row * GameHelper.Singleton.CellWidth) +
                      GameHelper.Singleton.CellSpacing +
                      (GameHelper.Singleton.HeightOffset / 2);

            // Teleportation boxes can share a cell with a regular box, so they are spawned at a
            // different depth.
            float z = type == BoxTypeEnum.Teleportation ? 1 : 0;

            var spawnPosition = new Vector3(x, y, z);

            // If no prefab has this type, goBox is null and nothing is placed.
            var goBox = _boxes
                .Where(prefab => prefab.GetComponent<BoxController>().Type == type)
                .FirstOrDefault();

            if (goBox != null)
            {
                GameObject boxGameObject = Instantiate(goBox.gameObject, spawnPosition, transform.rotation);
                // Names carry 1-based coordinates, so a prefab named Blue placed at row 0, column
                // 2 becomes "Blue 1x3".
                boxGameObject.name = string.Format("{0} {1}x{2}", goBox.name, row + 1, column + 1);
                boxGameObject.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale, GameHelper.Singleton.BoxScale, 0);
                // Parenting keeps spawned boxes under this controller, so they go inactive with
                // it.
                boxGameObject.transform.SetParent(gameObject.transform);

                var box = boxGameObject.gameObject.GetComponent(typeof(BoxController)) as BoxController;

                //Set the drag delegate handler for the box
                box.OnDragEnd += OnBoxDragEnd;

                //Set the delegete handler to destroy the box
                box.OnDelete += OnBoxDelete;

                //Set the delegate for teleportation
                box.OnTeleportationEnd += this.TeleportationEnd;

                //Set the delegate for clone
                box.OnCloneEnd += this.CloneEnd;

                //Set the boxe as in the game
                box.isGameBox = true;

                //Enable the box, so the listeners are bound
                box.Enable(true);

                // The arrow is stored on every box so that GetCurrentGameMove can save it.
                box.MoveArrow = moveArrow;

                //Set the arrow so we know what to search for when trying to solve-tutorial puzzle                
                if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.PlayTutorial && moveArrow != Arrow.None)
                {
                    // The arrow child is looked up by the enum value's name, so each Arrow value
                    // used in a tutorial needs a child with exactly that name.
                    box.transform.Find(moveArrow.ToString()).gameObject.SetActive(true);
                }

                //Hide arrow child object
                if (box.transform.childCount > 0)
                {
                    // Child 0 is deactivated on every box that has children; this runs after the
                    // tutorial arrow step above.
                    var arrow = box.transform.GetChild(0).gameObject;
                    arrow.SetActive(false);
                }

                //Hide change indicator, show x indicator
                if (isCracked)
                {
                    box.isCracked = isCracked;
                    // A cracked box needs a second child at index 1, the indicator that is
                    // switched on here.
                    var indicator = box.transform.GetChild(1).gameObject;
                    indicator.SetActive(true);
                }

                //Set coordinates
                box.SetCoordinates(row, column);

                //Set box type and place
                if (type == BoxTypeEnum.Teleportation)
                {
                    // Teleportation boxes are not stored in _gameBoxTable, so a teleportation box
                    // and a regular box can hold the same row and column.
                    _teleportationBoxes.Add(boxGameObject);
                }
                else
                {
                    _gameBoxTable[row][column] = boxGameObject;
                }

                boxGameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Boxes drag handler. Has logic to determine swapping of boxes or put it to original
        /// position.
        /// </summary>
        /// <param name="box"></param>
        protected void OnBoxDragEnd(GameObject box, Vector3 originalPosition)
        {
            // Drop targets are tried in a fixed order: a game box under the drop point, then
            // another teleportation box whose Rect contains it, then a cell of _gridTable. If none
            // matches, the box goes back to where the drag began. Each case computes an offset,
            // and the single Move at the end applies it to the dragged box.
            var boxController = box.gameObject.GetComponent(typeof(BoxController)) as BoxController;
            var selected = _gameBoxTable.Find(box.transform.position, true);

            Vector3 move;

            //Game box swap
            if (selected != null)
            {
                var selectedController = selected.gameObject.GetComponent(typeof(BoxController)) as BoxController;

                // The table entries are exchanged first. The other box is then sent by an offset
                // to the dragged box's start, and the dragged box is aimed at the other box's
                // current spot.
                _gameBoxTable.Swap(boxController.Column, boxController.Row, selectedController.Column, selectedController.Row);
                selectedController.Move(originalPosition - selected.transform.position);
                move = selected.transform.position - box.transform.position;
            }
            else
            {
                //Teleportation box swap
                var teleportationSwap = _teleportationBoxes.Where(x => x.GetComponent<BoxController>().Rect.Contains(box.transform.position) && x != box).FirstOrDefault();
                // The grid lookup is skipped when there is no _gridTable.
                var gridBox = _gridTable == null ? null : _gridTable.Find(box.transform.position, false);

                // The teleportation search above excludes the dragged box itself. A matched
                // teleportation box is given the dragged box's Row and Column and moved to its
                // start point.
                if (teleportationSwap != null)
                {
                    var teleportationController = teleportationSwap.gameObject.GetComponent(typeof(BoxController)) as BoxController;

                    _gameBoxTable.Swap(boxController.Column, boxController.Row, teleportationController.Column, teleportationController.Row);
                    teleportationController.SetCoordinates(boxController.Row, boxController.Column);
                    teleportationController.Move(originalPosition - teleportationSwap.transform.position);
                    move = teleportationSwap.transform.position - box.transform.position;
                }
                else if (gridBox != null)
                {
                    var gridController = gridBox.gameObject.GetComponent(typeof(BoxController)) as BoxController;

                    // A dragged teleportation box has no table entry, so it only takes the grid
                    // cell's coordinates; a regular box has its table entry swapped with that cell
                    // instead.
                    if (box.GetComponent<BoxController>().Type == BoxTypeEnum.Teleportation)
                    {
                        box.GetComponent<BoxController>().SetCoordinates(gridController.Row, gridController.Column);
                    }
                    else
                    {
                        _gameBoxTable.Swap(boxController.Column, boxController.Row, gridController.Column, gridController.Row);
                    }
                    move = gridBox.transform.position - box.transform.position;
                }
                else
                {
                    //No box to swap
                    move = originalPosition - box.transform.position;
                }
            }

            // Move takes an offset from the current position, not an absolute position.
            boxController.Move(move);
        }

        /// <summary>
        /// Deletes box GameObject.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="type"></param>
        protected void OnBoxDelete(BoxTypeEnum type, int row, int column)
        {
            // Teleportation boxes are found in their list by coordinates and removed before
            // Destroy, so the list does not keep a destroyed object.
            if (type == BoxTypeEnum.Teleportation)
            {
                var box = _teleportationBoxes.Where(x => x.GetComponent<BoxController>().Row == row && x.GetComponent<BoxController>().Column == column).FirstOrDefault();
                _teleportationBoxes.Remove(box);
                Destroy(box);
            }
            else
            {
                Destroy(_gameBoxTable[row][column]);
                // The cell is set to null so that ClearGameScene and GetCurrentGameMove, which
                // skip null cells, ignore it afterwards.
                _gameBoxTable[row][column] = null;
            }
        }

        /// <summary>
        /// On teleportation end callback
        /// </summary>
        protected void TeleportationEnd()
        {
            // Both animation flags are cleared before CompleteMove, so the board is idle when the
            // move is counted.
            GameHelper.Singleton.Teleporting = false;
            GameHelper.Singleton.MovingBox = false;
            CompleteMove();
        }

        /// <summary>
        /// On clone end callback
        /// </summary>
        protected void CloneEnd()
        {
            // Same order as TeleportationEnd, but for the clone flag.
            GameHelper.Singleton.Cloning = false;
            GameHelper.Singleton.MovingBox = false;
            CompleteMove();
        }

        /// <summary>
        /// Completes the move and decrements move count if applicable
        /// </summary>
        protected void CompleteMove()
        {
            // Clears the arrows, raises Pop on GameHelper and lowers the move counter by one.
            _gameBoxTable.ClearMoveArrows();
            GameHelper.Singleton.Pop = true;
            MovesDecrement();
        }

        /// <summary>
        /// Decrements move count and thus create a Game move
        /// </summary>
        protected void MovesDecrement()
        {
            // Keeps the local counter and the on-screen moves display in step; both go down
            // together.
            _currentMove--;
            _movesController.Decrement();
        }

        /// <summary>
        /// Saves the game to xml file. Every successful move is saved.
        /// If start is true, game will be added as the first solve move (all subsequential moves delete from the objec)
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="currentMove"></param>
        /// <param name="start"></param>
        public void SaveGame(int moves, int currentMove, bool start, string puzzleName = null)
        {
            // Snapshot of the live board; its Move is set to currentMove below.
            var gameMove = GetCurrentGameMove();

            if (string.IsNullOrEmpty(puzzleName))
            {
                // With no name the default file puzzle_game.xml is used; a name such as "abc"
                // gives puzzle_abc.xml under PuzzlePath.
                puzzleName = "game";
            }

            string path = System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, string.Format("puzzle_{0}.xml", puzzleName));
            Debug.Log(path);

            gameMove.Move = currentMove;

            //Store game as a solve move
            if (puzzleName.Equals("game"))
            {
                // A start save discards every stored move, so the snapshot becomes the only entry.
                // Later saves replace only the entry with the same move number: with stored moves
                // 3 and 2, saving currentMove 2 removes the old 2 and appends the new one.
                if (start)
                {
                    //Clear previous solve moves
                    _currentGame.GameMoves.Clear();
                    _currentGame.GameMoves.Add(gameMove);
                }
                else
                {
                    //Clear previous solve moves
                    var currentSolveMove = _currentGame.GameMoves.Where(x => x.Move == currentMove).FirstOrDefault();
                    if (currentSolveMove != null)
                    {
                        _currentGame.GameMoves.Remove(currentSolveMove);
                    }
                    //Store new solve move
                    _currentGame.GameMoves.Add(gameMove);
                }
            }
            else
            {
                //Preview puzzle in create mode, clear previous solve moves
                var currentSolveMove = _currentGame.GameMoves.Where(x => x.Move == currentMove).FirstOrDefault();
                // Named puzzles follow the same replace-by-move-number rule, and the start reset
                // never applies to them.
                if (currentSolveMove != null)
                {
                    _currentGame.GameMoves.Remove(currentSolveMove);
                }
                gameMove.Move = currentMove;
                _currentGame.GameMoves.Add(gameMove);
            }

            // The whole Game, with all its moves, is rewritten on each save.
            XmlSerializerWrapper.SerializeToXml(_currentGame, path);
        }

        /// <summary>
        /// Saves the game to string. Every successful move is saved.
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="currentMove"></param>
        /// <param name="start"></param>
        public string SaveGameAsString(int moves, int currentMove)
        {
            // Applies the same replace-by-move-number update as SaveGame, but returns _currentGame
            // as an XML string and writes no file.
            var gameMove = GetCurrentGameMove();

            //Clear previous solve moves
            var currentSolveMove = _currentGame.GameMoves.Where(x => x.Move == currentMove).FirstOrDefault();
            if (currentSolveMove != null)
            {
                _currentGame.GameMoves.Remove(currentSolveMove);
            }
            gameMove.Move = currentMove;
            _currentGame.GameMoves.Add(gameMove);

            return XmlSerializerWrapper.SerializeToXml(_currentGame);
        }

        /// <summary>
        /// Removes the temp xml file for game in loaded puzzle.
        /// </summary>
        /// <param name="puzzleName"></param>
        public void DeleteLoadedGameTempFile(string puzzleName)
        {
            // Uses the same naming rule as SaveGame, so an empty name removes puzzle_game.xml; a
            // missing file is not an error.
            if (string.IsNullOrEmpty(puzzleName))
            {
                puzzleName = "game";
            }

            string path = System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, string.Format("puzzle_{0}.xml", puzzleName));

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
        }

        /// <summary>
        /// Loads the game from xml file if applicable. Tutorial play mode games are loaded from
        /// Resources/TutorialFiles, all other puzzles for play and create mode are loaded from xml files.
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="currentMove"></param>
        public void LoadGame(ref int moves, ref int currentMove, string puzzleName = null)
        {
            // In tutorial mode puzzleName must not be null, because Contains is called on it. The
            // first TextAsset whose name contains puzzleName is taken.
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.PlayTutorial)
            {
                UnityEngine.Object[] multiObjs;

                if (puzzleName.Contains("Secondary"))
                {
                    multiObjs = Resources.LoadAll("TutorialFiles/Secondary", typeof(TextAsset));
                }
                else
                {
                    multiObjs = Resources.LoadAll("TutorialFiles", typeof(TextAsset));
                }

                var resource = multiObjs.Where(x => x.name.Contains(puzzleName)).FirstOrDefault() as TextAsset;
                LoadGameData(ref moves, ref currentMove, resource.text);
            }
            else
            {
                string path = string.Empty;

                if (!string.IsNullOrEmpty(puzzleName))
                {
                    path = System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, string.Format("puzzle_{0}.xml", puzzleName));
                }
                else
                {
                    path = System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, "puzzle_game.xml");
                }
                // For saved puzzles a missing file loads nothing and leaves moves and currentMove
                // unchanged.
                if (System.IO.File.Exists(path))
                {
                    string file = System.IO.File.ReadAllText(path);
                    LoadGameData(ref moves, ref currentMove, file);
                }
            }
        }

        /// <summary>
        /// Loads the game from string.
        /// </summary>
        /// <param name="moves"></param>
        /// <param name="currentMove"></param>
        public void LoadGameData(ref int moves, ref int currentMove, string data)
        {
            // Existing boxes are destroyed first, so the loaded move fully replaces the board.
            ClearGameScene();

            Game game = new Game();
            GameMove gameMove = new GameMove();

            game = XmlSerializerWrapper.DeserializeToObject<Game>(data);

            //Full game
            if (currentMove == 0)
            {
                // currentMove 0 means load the latest state, so the entry with the highest Move is
                // taken. With entries 1, 2 and 3, move 3 is placed, and moves and currentMove both
                // become 3 below.
                var lastMove = game.GameMoves.OrderBy(x => x.Move).Last();

                if (lastMove != null)
                {
                    gameMove = lastMove;
                }
            }
            else
            {
                // A ref parameter cannot be captured by a lambda, so its value is copied to a
                // local first.
                int move = currentMove;
                gameMove = game.GameMoves.Where(x => x.Move == move).FirstOrDefault();
            }

            foreach (var box in gameMove.GameBoxes)
            {
                PlaceBox(box.Row, box.Column, box.Type, box.MoveArrow, System.Convert.ToBoolean(box.IsCracked));
            }

            // Regular boxes are placed before teleportation boxes; teleportation boxes read from
            // the file carry only their type and coordinates.
            _teleportationBoxes = new System.Collections.Generic.List<GameObject>();
            foreach (var box in gameMove.TeleportationBoxes)
            {
                PlaceBox(box.Row, box.Column, box.Type);
            }

            if (currentMove == 0)
            {
                // Only a full load resets the moves display and writes back through the ref
                // parameters.
                _movesController.SetTotalMoves(gameMove.Move);
                currentMove = moves = gameMove.Move;
            }

            // The loaded Game, with all its other moves, becomes the one that later saves modify.
            _currentGame = game;

            // No backgrounds for create
            if (GameHelper.Singleton.LoadedScene != SceneTypeEnum.Create)
            {
                // _doNotReloadBg skips exactly one background reset and then clears itself.
                // Otherwise every background is turned off and the one at the saved
                // BackgroundIndex is shown.
                if (_doNotReloadBg)
                {
                    _doNotReloadBg = false;
                }
                else
                {
                    //Reset backgrounds
                    TurnOffBgs();

                    //Set background to loaded one
                    _backgrounds[game.BackgroundIndex].SetActive(true);
                }
            }
        }

        /// <summary>
        /// Destroys every box in the table and in the teleportation list, then replaces both with
        /// empty containers sized from GameHelper's current Rows and Columns, so later placements
        /// index a grid of the current size.
        /// </summary>
        public void ClearGameScene()
        {
            foreach (var list in _gameBoxTable)
            {
                foreach (var box in list)
                {
                    if (box != null)
                    {
                        Destroy(box);
                    }
                }
            }

            foreach (var box in _teleportationBoxes)
            {
                Destroy(box);
            }
            _gameBoxTable = new BoxTable(GameHelper.Singleton.Rows, GameHelper.Singleton.Columns);
            _teleportationBoxes = new System.Collections.Generic.List<GameObject>();
        }

        /// <summary>
        /// Requires _backgrounds, which is null in the Create scene.
        /// </summary>
        public void TurnOffBgs()
        {
            foreach (var bg in _backgrounds)
            {
                bg.SetActive(false);
            }
        }

        /// <summary>
        /// Converts the live board into a serializable GameMove. Regular boxes keep their type,
        /// crack flag (as 0 or 1), coordinates and move arrow, while teleportation boxes keep only
        /// type and coordinates. Callers set Move.
        /// </summary>
        private GameMove GetCurrentGameMove()
        {
            //Transform box table to serializable object
            GameMove gameMove = new GameMove();
            foreach (var list in _gameBoxTable)
            {
                foreach (var box in list)
                {
                    if (box != null)
                    {
                        var boxController = box.GetComponent(typeof(BoxController)) as BoxController;
                        var boxToSave = new Box();
                        boxToSave.Type = boxController.Type;
                        boxToSave.IsCracked = System.Convert.ToInt16(boxController.isCracked);
                        boxToSave.Row = boxController.Row;
                        boxToSave.Column = boxController.Column;
                        boxToSave.MoveArrow = boxController.MoveArrow;

                        gameMove.GameBoxes.Add(boxToSave);
                    }
                }
            }

            //Transform teleporation boxes to serializable object
            foreach (var box in _teleportationBoxes)
            {
                var boxController = box.GetComponent(typeof(BoxController)) as BoxController;
                var boxToSave = new Box();

                boxToSave.Type = boxController.Type;
                boxToSave.Row = boxController.Row;
                boxToSave.Column = boxController.Column;

                gameMove.TeleportationBoxes.Add(boxToSave);
            }

            return gameMove;
        }

        /// <summary>
        /// Handles change scene attempts
        /// </summary>
        /// <param name="button"></param>
        protected void GameController_OnSceneChange(SceneTypeEnum newScene, bool collapseButtonClick)
        {
            // Stored so that the dialog callback, which runs later, knows where to go.
            _newScene = newScene;

            // Only Create and Test set the prompt flag here from the board state; in other scenes
            // _firstMoveMade keeps the value it already has.
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Create
                || GameHelper.Singleton.LoadedScene == SceneTypeEnum.Test)
            {
                //Test -> Create go without pop-up
                if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Test && newScene == SceneTypeEnum.Create)
                {
                    _firstMoveMade = false;
                }
                else
                {
                    //New puzzle with one move
                    if (string.IsNullOrEmpty(_puzzleName) && !IsGameEmpty())
                    {
                        // A puzzle without a name counts as changed as soon as it holds any box.
                        _firstMoveMade = true;
                    }

                    //Loaded puzzle, check if there are any move
                    if (IsGameUpdated())
                    {
                        // IsGameUpdated compares the board with the saved file; either check alone
                        // is enough to require confirmation.
                        _firstMoveMade = true;
                    }
                }
            }

            if (_firstMoveMade)
            {
                // Create and Test warn about unsaved work; other scenes show a plain leave
                // confirmation.
                MessageBoxIds messageBoxId = GameHelper.Singleton.LoadedScene == SceneTypeEnum.Create || GameHelper.Singleton.LoadedScene == SceneTypeEnum.Test ?
                                       MessageBoxIds.LeavePuzzleWithoutSaving : MessageBoxIds.LeavePuzzleConfirm;

                MessageBoxController.Show(messageBoxId,
                    MsgBoxButtons.YES_NO, (id, btn) =>
                    {
                        Debug.Log("Message ID: " + id + " Button: " + btn);

                        MessageBoxController.Close();
                        //Message box question answere
                        if (btn == DialogResult.YES_OK)
                        {
                            // On yes the handler detaches itself before switching scene and resets
                            // the flag, so the next visit starts clean. Subclasses can add work
                            // through OnSceneChangeInternal.
                            _mainButtonsController.OnSceneChange -= GameController_OnSceneChange;
                            _firstMoveMade = false;
                            OnSceneChangeInternal(collapseButtonClick);
                        }
                        else if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Create)
                        {
                            // Declining in Create calls the main buttons' collapse action;
                            // declining in any other scene only closes the box.
                            _mainButtonsController.CollapseButtonClick();
                        }
                    },
                    true);
            }
            else
            {
                // With nothing to confirm, the scene switches at once, and the handler is detached
                // first as in the confirmed path.
                _mainButtonsController.OnSceneChange -= GameController_OnSceneChange;
                ChangeScene(collapseButtonClick);
            }
        }

        protected virtual void OnSceneChangeInternal(bool collapseButtonClick)
        {
            ChangeScene(collapseButtonClick);
        }
        /// <summary>
        /// Maps the stored target scene to the matching main-button action; any scene not listed,
        /// such as Play or Test, does nothing.
        /// </summary>
        protected void ChangeScene(bool collapseButtonClick)
        {
            switch (_newScene)
            {
                case SceneTypeEnum.Intro:
                    _mainButtonsController.HomeButtonClick();
                    break;
                case SceneTypeEnum.Edit:
                    _mainButtonsController.EditButtonClick(collapseButtonClick);
                    break;
                case SceneTypeEnum.Create:
                    // Leaving Play for Create opens the editor on a new puzzle instead of the one
                    // being played.
                    if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Play)
                    {
                        _puzzleName = "new";
                    }
                    _mainButtonsController.CreateButtonClick(_puzzleName, collapseButtonClick);
                    break;
                case SceneTypeEnum.Search:
                    _mainButtonsController.SearchButtonClick(collapseButtonClick);
                    break;
                case SceneTypeEnum.Stats:
                    _mainButtonsController.StatsButtonClick();
                    break;
                case SceneTypeEnum.Store:
                    _mainButtonsController.StoreButtonClick(true);
                    break;
                case SceneTypeEnum.Tutorials:
                    _mainButtonsController.TutorialsButtonClick(collapseButtonClick);
                    break;
            }
        }

        /// <summary>
        /// Returns true when the saved file's latest move differs from the live board or the
        /// background index differs; with no saved file it returns false.
        /// </summary>
        protected bool IsGameUpdated()
        {
            string path = string.Empty;

            if (!string.IsNullOrEmpty(_puzzleName))
            {
                path = System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, string.Format("puzzle_{0}.xml", _puzzleName));
            }
            else
            {
                path = System.IO.Path.Combine(GameHelper.Singleton.PuzzlePath, "puzzle_game.xml");
            }

            if (System.IO.File.Exists(path))
            {
                string file = System.IO.File.ReadAllText(path);
                Game game = XmlSerializerWrapper.DeserializeToObject<Game>(file);
                var gameMove = game.GameMoves.OrderBy(x => x.Move).Last();

                var gameMoveCurr = GetCurrentGameMove();
                // The live snapshot takes the saved move number, so both sides carry the same Move
                // before Equals.
                gameMoveCurr.Move = gameMove.Move;

                return !gameMoveCurr.Equals(gameMove) || _currentGame.BackgroundIndex != game.BackgroundIndex;
            }

            return false;
        }

        /// <summary>
        /// Empty means there are no regular boxes and no teleportation boxes.
        /// </summary>
        protected bool IsGameEmpty()
        {
            var gameMoveCurr = GetCurrentGameMove();
            if (gameMoveCurr.GameBoxes.Count == 0 && gameMoveCurr.TeleportationBoxes.Count == 0)
            {
                return true;
            }
            return false;
        }
    }
}
