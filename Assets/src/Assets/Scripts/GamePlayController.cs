/*
 * Runs a published puzzle in play mode on top of the tutorial controller. Enable loads the
 * puzzle's data, reward points and solved flag. The lifecycle overrides show the controls and
 * spawn a drone messenger. A solve goes through GameEnded, which records a solved stat and then
 * asks for a rating, acknowledges an earlier rating, or reports the puzzle as already solved.
 * Leaving through a scene change, a fifth back step, or pausing the app after the first move
 * records a failed stat instead. Provider handlers are attached just before each request and
 * detached inside their callback, so each request is handled once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Providers;
using Entities;
using UnityEngine;

namespace Assets.Scripts
{
    public class GamePlayController : GameTutorialController
    {
        /// <summary>
        /// Reward value set by Enable; sent with both solved and failed stats, and shown by the
        /// drone on a first solve.
        /// </summary>
        protected decimal _points;
        /// <summary>
        /// True when the player had solved this puzzle before; GameEnded then skips points, rating
        /// and attempt recording.
        /// </summary>
        protected bool _isSolved;
        /// <summary>
        /// Once-per-Enable guard for GameEnded; OnApplicationPause also checks it so that pausing
        /// after a win records no failure.
        /// </summary>
        private bool _gameEnded;
        private GameObject drone;
        /// <summary>
        /// Counts the calls to MovesIncremented that step back and is reset on each enable; only
        /// the fifth one records a failed stat.
        /// </summary>
        private byte _backButtonClicks;
        private GameObject _hint;

        #region Lifecycle methods

        protected override void AwakeInternal()
        {
            base.AwakeInternal();

            _hint = Resources.Load("Prefabs/Hint", typeof (GameObject)) as GameObject;

            float x;
            // Top toolbar row. The x formula (1.5 scaled cell widths plus two tool spacings) puts
            // the hint button where the test controller puts its ChangeBG button.
            float y = GameHelper.Singleton.RightUpperCorner.y - GameHelper.Singleton.CellWidth / 2 - GameHelper.Singleton.CellSpacing - GameHelper.Singleton.HeightOffset;
            Vector2 buttonPosition;
            x = GameHelper.Singleton.LeftLowerCorner.x + GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling * 1.5f + GameHelper.Singleton.ToolsSpacing * 2;
            buttonPosition = new Vector2(x, y);
            _hint = Instantiate(_hint, buttonPosition,
                       Quaternion.identity);
            _hint.gameObject.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling,
                GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0);
            // Its clicks arrive in OnButtonSelect; the parenting below makes it enable and disable
            // with this controller.
            _hint.GetComponent<ButtonController>().OnSelect += OnButtonSelect;
            _hint.transform.parent = transform;
            // Stays hidden unless OnEnableInternal finds hints enabled.
            _hint.SetActive(false);
        }

        protected override void StartInternal()
        {
            base.StartInternal();
        }

        protected override void OnEnableInternal()
        {
            base.OnEnableInternal();
            if (GameHelper.Singleton.EnableHints)
                _hint.SetActive(true);
            _newScene = SceneTypeEnum.Search;
            _mainButtonsController.OnSceneChange -= GameController_OnSceneChange;
            if (_movesController != null)
                _movesController.SetActive(true);
            _stopButton.SetActive(true);
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.Play;
            // A fresh drone is made on each enable and destroyed in OnDisableInternal; GameEnded
            // uses it to show the points.
            drone = Resources.Load("Prefabs/DroneMessenger", typeof (GameObject)) as GameObject;
            drone = Instantiate(drone, new Vector3(0, 0, 0), Quaternion.identity);
            _mainButtonsController.OnSceneChange += GameController_OnSceneChange;
            _backButtonClicks = 0;
        }

        protected override void OnDisableInternal()
        {
            _mainButtonsController.OnSceneChange -= GameController_OnSceneChange;
            base.OnDisableInternal();
            Destroy(drone);
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();
        }

        #endregion

        /// <summary>
        /// Activates the object and then resets the per-puzzle state. Clearing _gameEnded lets
        /// GameEnded fire again for this puzzle. LoadGameData fills _moves and _currentMove by
        /// reference from the puzzle's data string.
        /// </summary>
        public void Enable(Puzzle puzzle, decimal points, bool isSolved)
        {
            gameObject.SetActive(true);
            _loadedPuzzle = puzzle;
            _points = points;
            _isSolved = isSolved;
            _currentMove = 0;
            _puzzleName = puzzle.Name;
            _gameEnded = false;
            LoadGameData(ref _moves, ref _currentMove, puzzle.Data);
        }

        public override void MovesIncremented(int moves)
        {
            // Acts only when the requested move number is above the current one; equal or lower
            // values are ignored. The game is then reloaded from the puzzle's named save, with
            // _doNotReloadBg set so the background is kept.
            if (_currentMove < moves)
            {
                ++_backButtonClicks;
                if (_backButtonClicks == 5)
                {
                    AddFailedPuzzleStat();
                }

                base.MovesIncremented(moves);
                _doNotReloadBg = true;
                LoadGame(ref _moves, ref _currentMove, _loadedPuzzle.Name);
            }
        }

        protected override void GameEnded()
        {
            // Repeated end signals are ignored until the next Enable.
            if (_gameEnded) return;
            _gameEnded = true;
            //stats
            puzzleStatProvider.AddPuzzleStat(_loadedPuzzle.Id, true, _points);
            if (!_isSolved)
            {
                _firstMoveMade = false;
                drone.GetComponent<DroneMessengerController>().ShowPointsEarned(_points);
                _movesController.SetActive(false);
                GameHelper.Singleton.RefetchPuzzles = true;
                _stopButton.SetActive(false);
                _mainButtonsController.collapseButton.SetActive(false);
                if (!GameHelper.Singleton.AttemptedPuzzles.Any(x => x.PuzzleId == _loadedPuzzle.Id))
                    MessageBoxController.ShowRating(MessageBoxIds.RatePuzzle, "Please rate the puzzle.",
                        MessageBoxRatingResponse, false);
                else
                    MessageBoxController.Show(MessageBoxIds.PuzzleWasAlreadyRated, MsgBoxButtons.OK,
                        delegate(MessageBoxIds id, DialogResult result)
                        {
                            DeleteLoadedGameTempFile(_loadedPuzzle.Name);
                            _firstMoveMade = false;
                            //check for new earned box
                            itemProvider.onGetUserItemsCallback += CheckForNewEarnedBox;
                            // CheckForNewEarnedBox detaches itself, so this handler fires for this
                            // request only.
                            itemProvider.GetUserItems();
                            MessageBoxController.Close();
                            _mainButtonsController.SearchButtonClick(false);
                        }, false);
                GameHelper.Singleton.AddPuzzleAttempt(new PuzzleStat()
                {
                    PuzzleId = _loadedPuzzle.Id,
                    Solved = true
                });
            }
            else
            {
                // This branch shows no points, adds no attempt and runs no earned-box check; it
                // only clears the temp file and returns to search.
                Debug.Log("Already solved");
                MessageBoxController.Show(MessageBoxIds.PuzzleAlreadySolved, MsgBoxButtons.OK,
                    delegate(MessageBoxIds id, DialogResult result)
                    {
                        DeleteLoadedGameTempFile(_loadedPuzzle.Name);
                        _firstMoveMade = false;
                        MessageBoxController.Close();
                        _mainButtonsController.SearchButtonClick(false);
                    }, true);
            }
        }

        protected override void OnButtonSelect(ButtonTypeEnum type)
        {
            switch (type)
            {
                case ButtonTypeEnum.Stop:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Stop;
                    // Puzzles are refetched only when the box table reports it is cleared.
                    if (_gameBoxTable.IsCleared()) GameHelper.Singleton.RefetchPuzzles = true;
                    _mainButtonsController.SearchButtonClick(false);
                    break;
                case ButtonTypeEnum.Tip:
                    // The Game is rebuilt from the puzzle data on each tip, and the hint is taken
                    // for _currentMove. If the table holds a box at the hint's row and column, its
                    // arrow is set. The child object whose name equals the arrow enum's text is
                    // then shown, so the box prefab needs children with those names.
                    Game game = Game.GetGame(_loadedPuzzle.Data);
                    Box hintBox = game.GetHintBox(_currentMove);
                    GameObject boxGo = _gameBoxTable[hintBox.Row][hintBox.Column];
                    if (boxGo != null)
                    {
                        BoxController boxController = boxGo.GetComponent<BoxController>();
                        boxController.MoveArrow = hintBox.MoveArrow;
                        boxController.transform.Find(hintBox.MoveArrow.ToString()).gameObject.SetActive(true);
                    }
                    break;
            }
        }

        protected override void OnSceneChangeInternal(bool collapseButtonClick)
        {
            DeleteLoadedGameTempFile(_loadedPuzzle.Name);
            _stopButton.SetActive(false);
            _mainButtonsController.collapseButton.SetActive(false);
            _movesController.SetActive(false);
            GameHelper.Singleton.AddPuzzleAttempt(new PuzzleStat()
            {
                PuzzleId = _loadedPuzzle.Id,
                Solved = false
            }, () => {
                    MessageBoxController.ShowRating(MessageBoxIds.RatePuzzle, "Please rate the puzzle.", MessageBoxRatingResponse, true);
                }, 
                () => {
                    ChangeScene(collapseButtonClick);
                });
            AddFailedPuzzleStat();
        }

        /// <summary>
        /// Only closes the box; the play controller does no navigation at this point.
        /// </summary>
        protected override void MessageBoxGameEndResponse(MessageBoxIds id, DialogResult btn)
        {
            MessageBoxController.Close();
        }

        private void MessageBoxRatingResponse(MessageBoxIds id, int starRating)
        {
            // The temp save is deleted before the rating request, so it is gone even if rating
            // fails.
            DeleteLoadedGameTempFile(_loadedPuzzle.Name);
            rateProvider.onPuzzleRateCallback += RateProvider_onPuzzleRateCallback;
            rateProvider.RatePuzzle(_loadedPuzzle.Id, starRating);
        }

        void RateProvider_onPuzzleRateCallback(Response response)
        {
            // The handler detaches first, so a later rating does not run it twice. On failure the
            // RatingFail box is shown and the scene stays.
            rateProvider.onPuzzleRateCallback -= RateProvider_onPuzzleRateCallback;
            if (response.Success)
            {
                _puzzleName = "new";
                MessageBoxController.Close();
                //check for new earned box
                itemProvider.onGetUserItemsCallback += CheckForNewEarnedBox;
                itemProvider.GetUserItems();
                ChangeScene(true);
            }
            else
                MessageBoxController.Show(MessageBoxIds.RatingFail, MsgBoxButtons.OK, MessageBoxOKResponse, true);
        }

        void CheckForNewEarnedBox(IEnumerable<UserItem> items)
        {
            // The handler detaches first; the badge shows only when at least one new box type was
            // earned.
            itemProvider.onGetUserItemsCallback -= CheckForNewEarnedBox;
            List<BoxTypeEnum> newEarnedBoxes = GameHelper.CheckForNewEarnedBox(items);
            if (newEarnedBoxes.Count > 0) _mainButtonsController.SetEarnedBoxesNotification(newEarnedBoxes.Count);
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Unity passes true when the app is being paused. A failure is recorded only when a
            // move was made, the game hasn't ended and the play scene is loaded.
            if (pauseStatus && _firstMoveMade && !_gameEnded && GameHelper.Singleton.LoadedScene == SceneTypeEnum.Play)
            {
                Debug.Log("User is running away without solving...");
                AddFailedPuzzleStat();
            }
        }

        protected override void AddFailedPuzzleStat()
        {
            // The same stat call GameEnded makes, with false for solved and the same points.
            puzzleStatProvider.AddPuzzleStat(_loadedPuzzle.Id, false, _points);
        }
    }
}
