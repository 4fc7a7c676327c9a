/*
 * Runs tutorial puzzle play. It builds the backgrounds, ground and stop button once, then each
 * frame reads a single touch that drags a box toward a neighbouring cell. Once the drag covers a
 * full cell, the move is committed as a swap, a teleport, a bomb explosion or a clone. After a
 * move, a coroutine drops boxes into gaps and pops matches repeatedly until the board settles. The
 * steps are coordinated through flags on GameHelper.Singleton (MovingBox, Teleporting, Pop,
 * Popping, InTransfer, MsgBox) that other components also set, so the order in which they are
 * raised and cleared decides when input is accepted. Message box callbacks restart the puzzle,
 * advance to the next tutorial or return to the tutorial list.
 */
using Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class GameTutorialController : GameBaseController
    {
        /// <summary>
        /// Set for the whole run of PopCoroutine, so UpdateInternal cannot start a second one while
        /// the first is still waiting.
        /// </summary>
        protected bool _popCoroutineStarted;
        protected Puzzle _loadedPuzzle;
        /// <summary>
        /// The box under the finger while a drag is in progress.
        /// </summary>
        protected GameObject _movingBox1;
        /// <summary>
        /// The box in the neighbouring cell the drag points at, or null when that cell is empty or
        /// off the board; it is recomputed each frame as the drag direction changes.
        /// </summary>
        protected GameObject _movingBox2;
        /// <summary>
        /// Captured after the box is lifted, so its z is -1; code that puts the box back therefore
        /// rebuilds the vector with z 0.
        /// </summary>
        protected Vector3 _mb1OriginalPosition;
        /// <summary>
        /// Where the current neighbour stood before it was pushed aside, used to put it back when
        /// the drag turns to another neighbour or is rejected.
        /// </summary>
        protected Vector3 _mb2OriginalPosition;
        protected Vector3 _previousTouchPosition;
        protected float _cameraZ;
        protected GameObject _ground;
        protected GameObject _stopButton;
        protected bool _canUploadGame;

        protected override void AwakeInternal()
        {
            _backgrounds = new List<GameObject>();
            var background = Instantiate(Resources.Load("Prefabs/Backgrounds/Background_Serenity", typeof(GameObject)) as GameObject);
            background.transform.SetParent(transform);
            background.transform.Find("Canvas").GetComponent<Canvas>().worldCamera = Camera.main;
            _backgrounds.Add(background);
            background = Instantiate(Resources.Load("Prefabs/Backgrounds/Background_Moon", typeof(GameObject)) as GameObject);
            background.transform.SetParent(transform);
            background.transform.Find("Canvas").GetComponent<Canvas>().worldCamera = Camera.main;
            _backgrounds.Add(background);
            background = Instantiate(Resources.Load("Prefabs/Backgrounds/Background_JungleStorm", typeof(GameObject)) as GameObject);
            background.transform.SetParent(transform);
            background.transform.Find("Canvas").GetComponent<Canvas>().worldCamera = Camera.main;
            _backgrounds.Add(background);

            _ground = (Resources.Load("Prefabs/ground", typeof(GameObject)) as GameObject);
            // Ground scale relative to one cell. Example: CellWidth 1, CellSpacing 0.1, BoxScale 1
            // gives (1.5 + 0.1) * 1 / 1 = 1.6.
            var scale = ((GameHelper.Singleton.CellWidth * 1.5f + GameHelper.Singleton.CellSpacing) * GameHelper.Singleton.BoxScale) / GameHelper.Singleton.CellWidth;
            // Centres the ground half of its own height (1.5 cells plus spacing) above the lower
            // board corner, shifted by half the height offset.
            _ground = Instantiate(_ground, new Vector2(0, GameHelper.Singleton.HeightOffset / 2 + GameHelper.Singleton.LeftLowerCorner.y + (GameHelper.Singleton.CellWidth * 1.5f + GameHelper.Singleton.CellSpacing) / 2), Quaternion.identity);
            _ground.GetComponent<Transform>().localScale = new Vector2(scale, scale);
            _ground.transform.SetParent(transform);
            _stopButton = (Resources.Load("Prefabs/Stop", typeof(GameObject)) as GameObject);

            // Places the stop button in the top-left corner: half a cell plus spacing and the
            // height offset below the top edge, and half a scaled tool box plus tool spacing in
            // from the left edge.
            var buttonPosY = GameHelper.Singleton.RightUpperCorner.y - (GameHelper.Singleton.CellWidth / 2) - GameHelper.Singleton.CellSpacing - GameHelper.Singleton.HeightOffset;
            var buttonPosX = GameHelper.Singleton.LeftLowerCorner.x + GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling / 2 + GameHelper.Singleton.ToolsSpacing;
            var pos = new Vector2(buttonPosX, buttonPosY);

            _stopButton = Instantiate(_stopButton, pos, Quaternion.identity);
            _stopButton.gameObject.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0);
            // Subscribes to the instantiated button, not the prefab loaded above; _stopButton is
            // reassigned to the instance first.
            _stopButton.GetComponent<ButtonController>().OnSelect += OnButtonSelect;
            _stopButton.transform.parent = transform;

            _firstMoveMade = false;
            _movesController.SwitchPlayMode(true);
        }

        protected override void StartInternal() { }

        /// <summary>
        /// Raising Pop makes the first UpdateInternal start PopCoroutine, which settles the board
        /// before any touch is accepted. The scene-change handler added here is removed in
        /// OnDisableInternal, so the two must stay paired.
        /// </summary>
        protected override void OnEnableInternal()
        {
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.PlayTutorial;
            GameHelper.Singleton.Pop = true;
            _canUploadGame = false;
            _mainButtonsController.OnSceneChange += GameController_OnSceneChange;
        }

        protected override void OnDisableInternal()
        {
            _mainButtonsController.OnSceneChange -= GameController_OnSceneChange;
        }

        protected override void UpdateInternal()
        {
            // Any open dialog, running pop or clone animation, or expanded main panel freezes both
            // touch handling and the pop check for this frame.
            if (GameHelper.Singleton.MsgBox || _canUploadGame || GameHelper.Singleton.Popping || GameHelper.Singleton.Cloning || GameHelper.Singleton.MainPanelExpanded)
            {
                return;
            }

            Play();
            // Waits for an active teleport to finish before settling the board.
            if (!_popCoroutineStarted && GameHelper.Singleton.Pop && !GameHelper.Singleton.Teleporting)
            {
                StartCoroutine(PopCoroutine());
            }
        }

        public override void Enable(string puzzleName)
        {
            base.Enable(puzzleName);
            // Reset before LoadGame, which fills both _moves and _currentMove by reference.
            _currentMove = 0;
            LoadGame(ref _moves, ref _currentMove, puzzleName);
        }

        public override void MovesIncremented(int moves)
        {
            base.MovesIncremented(moves);
            // Sets the base flag _doNotReloadBg, then reloads the same puzzle by name so the new
            // move count is applied.
            _doNotReloadBg = true;
            LoadGame(ref _moves, ref _currentMove, _puzzleName);
        }

        private void Play()
        {
            var error = false;
            // A cleared board is checked first, so a solved puzzle ends the game even when a
            // failure flag is also set.
            if (_gameBoxTable.IsCleared())
            {
                GameEnded();
                return;
            }

            if (GameHelper.Singleton.BoxFlewAway)
            {
                MessageBoxController.Show(MessageBoxIds.BoxCannotFlyAway, MsgBoxButtons.OK, MessageBoxOKResponseRestart);
                iTween.ShakePosition(Camera.main.gameObject, new Vector3(.05f, .05f, 0), 1f);
                AudioHelper.Singleton.PlayShakeAudio();
                Handheld.Vibrate();
                error = true;
            }
            else if (GameHelper.Singleton.GlassBoxBroke)
            {
                MessageBoxController.Show(MessageBoxIds.GlassBoxBroke, MsgBoxButtons.OK, MessageBoxOKResponseRestart);
                iTween.ShakePosition(Camera.main.gameObject, new Vector3(.05f, .05f, 0), 1f);
                AudioHelper.Singleton.PlayShakeAudio();
                Handheld.Vibrate();
                error = true;
            }
            else
            {
                // Running out of moves counts only once the board has stopped popping, so a last
                // move that clears the board is not reported as a failure.
                if (_currentMove == 0 && !GameHelper.Singleton.Pop && !GameHelper.Singleton.Popping)
                {
                    MessageBoxController.Show(MessageBoxIds.ReachedMaxMoves, MsgBoxButtons.OK, MessageBoxOKResponseRestart);
                    error = true;
                }
            }

            // A failure does not stop this frame; touch handling below still runs.
            if (error)
            {
                AddFailedPuzzleStat();
            }

            // Only single-finger input is handled; two or more touches are ignored.
            if (Input.touches.Length == 1)
            {
                if (!GameHelper.Singleton.MovingBox && !GameHelper.Singleton.Teleporting && !GameHelper.Singleton.Pop && Input.touches[0].phase == TouchPhase.Began)
                {
                    _movingBox2 = null;
                    var ray = Camera.main.ScreenPointToRay(Input.touches[0].position);
                    // Hits a 2D collider along the camera ray; the box is then located by the
                    // collider's position in the grid.
                    var hit = Physics2D.GetRayIntersection(ray, Mathf.Infinity);

                    var touchPosition = new Vector3(Input.touches[0].position.x, Input.touches[0].position.y, _cameraZ);
                    touchPosition = Camera.main.ScreenToWorldPoint(touchPosition);
                    if (hit.collider != null)
                    {
                        _movingBox1 = _gameBoxTable.Find(hit.collider.transform.position, false);
                        if (_movingBox1 != null)
                        {
                            var bc = _movingBox1.GetComponent(typeof(BoxController)) as BoxController;
                            // Asteroids and magnets cannot be picked up, so no drag begins.
                            if (bc.Type == BoxTypeEnum.Asteroid || bc.Type == BoxTypeEnum.Magnet)
                            {
                                return;
                            }

                            GameHelper.Singleton.MovingBox = true;
                            // Lifting to z -1 draws the dragged box in front of its neighbours.
                            _movingBox1.transform.position = new Vector3(_movingBox1.transform.position.x, _movingBox1.transform.position.y, -1f);
                            _mb1OriginalPosition = _movingBox1.transform.position;
                            _previousTouchPosition = touchPosition;
                        }
                    }
                }
                else if (GameHelper.Singleton.MovingBox && Input.touches[0].phase == TouchPhase.Moved)
                {
                    _firstMoveMade = true;
                    var touchPosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, _cameraZ);
                    touchPosition = Camera.main.ScreenToWorldPoint(touchPosition);
                    _previousTouchPosition = touchPosition;
                    // Offset from where the drag began, not from the last frame. The larger
                    // component picks the axis; for example (0.3, -0.5) is vertical and downward.
                    Vector3 totalMove = touchPosition - _mb1OriginalPosition;

                    var row = _movingBox1.GetComponent<BoxController>().Row;
                    var column = _movingBox1.GetComponent<BoxController>().Column;

                    int row2 = row;
                    int column2 = column;
                    #region Box Movement
                    if (Math.Abs(totalMove.x) > Math.Abs(totalMove.y))    //move Horizontally
                    {
                        column2 = MoveHorizontally(totalMove, row, column);
                    }
                    else  //move vertically
                    {
                        row2 = MoveVertically(totalMove, row, column);
                    }
                    #endregion

                    #region Start Moving
                    // MoveHorizontally and MoveVertically clear MovingBox through ResetMarkers
                    // once the drag reaches a full cell, so this block commits the move only then.
                    // Shorter drags just let the boxes follow the finger.
                    if (!GameHelper.Singleton.MovingBox)
                    {
                        var telBox = _teleportationBoxes.FirstOrDefault(x => x.GetComponent<BoxController>().Column == column2 && x.GetComponent<BoxController>().Row == row2);
                        // A bomb dragged onto any neighbour destroys both boxes.
                        if (_movingBox1.GetComponent<BoxController>().Type == BoxTypeEnum.Bomb && _movingBox2 != null)
                        {
                            ExplodeBomb(row, column, row2, column2);
                            return;
                        }
                        if (_movingBox2 != null)
                        {
                            // Bombs, asteroids and magnets cannot be displaced, and two clone
                            // boxes cannot be swapped.
                            if (_movingBox2.GetComponent<BoxController>().Type == BoxTypeEnum.Bomb || _movingBox2.GetComponent<BoxController>().Type == BoxTypeEnum.Asteroid
                                || _movingBox2.GetComponent<BoxController>().Type == BoxTypeEnum.Magnet
                                || _movingBox1.GetComponent<BoxController>().Type == BoxTypeEnum.Clone && _movingBox2.GetComponent<BoxController>().Type == BoxTypeEnum.Clone)
                            {
                                ReturnBoxToOriginalPosition();
                                return;
                            }
                        }
                        if (telBox != null)
                        {
                            if (_movingBox1.GetComponent<BoxController>().Type == BoxTypeEnum.Asteroid
                                || _movingBox1.GetComponent<BoxController>().Type == BoxTypeEnum.Magnet)
                            {
                                ReturnBoxToOriginalPosition();
                                return;
                            }
                        }
                        // Dragging onto a teleport cell sends the box to the other teleporter, but
                        // only if that teleporter's cell is empty in the table; otherwise the move
                        // is rejected. This looks up the other teleporter with FirstOrDefault, so
                        // it relies on a second one being present.
                        if (telBox != null)
                        {
                            var otherTelBox = _teleportationBoxes.FirstOrDefault(x => x != telBox);
                            if (_gameBoxTable[otherTelBox.GetComponent<BoxController>().Row][otherTelBox.GetComponent<BoxController>().Column] == null)
                            {
                                SaveMove(row, column, row2, column2);
                                AudioHelper.Singleton.PlayWarpAudio();

                                iTween.RotateFrom(_movingBox1, Vector3.forward * 270, 1f);
                                // The box spins and shrinks over one second; iTween then sends
                                // TeleporationTransition to the box, which uses
                                // OnCompleteDestination set just below.
                                iTween.ScaleTo(_movingBox1, iTween.Hash("scale", new Vector3(.1f, .1f, 0f), "time", 1f, "oncomplete", "TeleporationTransition"));

                                _movingBox1.GetComponent<BoxController>().OnCompleteDestination = new Vector3(otherTelBox.transform.position.x, otherTelBox.transform.position.y, 0);
                                // The first Swap moves the dragged box into the far teleporter's
                                // cell; the second exchanges the origin cell with the target cell.
                                _gameBoxTable.Swap(column, row, otherTelBox.GetComponent<BoxController>().Column, otherTelBox.GetComponent<BoxController>().Row);
                                _gameBoxTable.Swap(column, row, column2, row2);
                                // Teleporting keeps MovingBox raised at touch end and blocks new
                                // drags and pops until it is cleared elsewhere.
                                GameHelper.Singleton.Teleporting = true;
                                return;
                            }
                            else
                            {
                                ReturnBoxToOriginalPosition();
                                return;
                            }
                        }
                        // The reverse case: when the dragged box stands on a teleport cell, the
                        // neighbour it swaps with is sent to the other teleporter instead.
                        if (_movingBox2 != null)
                        {
                            var telbox = _teleportationBoxes.FirstOrDefault(x => x.GetComponent<BoxController>().Column == column && x.GetComponent<BoxController>().Row == row);
                            if (telbox != null)
                            {
                                SaveMove(row, column, row2, column2);
                                AudioHelper.Singleton.PlayWarpAudio();
                                var otherTeleBox = _teleportationBoxes.FirstOrDefault(x => x != telbox);

                                iTween.RotateFrom(_movingBox2, Vector3.forward * 270, 1f);
                                iTween.ScaleTo(_movingBox2, iTween.Hash("scale", new Vector3(.1f, .1f, 0f), "time", 1f, "oncomplete", "TeleporationTransition"));

                                _movingBox2.GetComponent<BoxController>().OnCompleteDestination = new Vector3(otherTeleBox.transform.position.x, otherTeleBox.transform.position.y, 0);
                                _gameBoxTable.Swap(otherTeleBox.GetComponent<BoxController>().Column, otherTeleBox.GetComponent<BoxController>().Row, column2, row2);
                                _gameBoxTable.Swap(column, row, column2, row2);
                                GameHelper.Singleton.Teleporting = true;
                                return;
                            }
                        }

                        bool isDrone = _movingBox1.GetComponent<BoxController>().Type == BoxTypeEnum.Drone;
                        // Rejects moves off the board. A normal box cannot move up into an empty
                        // cell (row + 1 is up) unless it would stick to a magnet; police boxes are
                        // exempt. A drone has the opposite rule and cannot move down into an empty
                        // cell. Example: a box at row 2 dragged up to an empty row 3 snaps back.
                        if (row2 < 0 || column2 < 0 || row2 >= GameHelper.Singleton.Rows || column2 >= GameHelper.Singleton.Columns ||
                            (_movingBox2 == null && isDrone == false && row2 == row + 1 && (_gameBoxTable.ShouldStickToMagnet(row2, column2, false) == false) && _movingBox1.GetComponent<BoxController>().Type != BoxTypeEnum.Police) ||
                                (_movingBox2 == null && isDrone == true && row2 == row - 1 && (_gameBoxTable.ShouldStickToMagnet(row2, column2, true) == false))
                            )
                        {
                            ReturnBoxToOriginalPosition();
                            return;
                        }

                        // SaveMove reads the box at the origin cell, so it must run before the
                        // Swap below.
                        SaveMove(row, column, row2, column2);
                        _movingBox1.transform.position = new Vector3(_movingBox1.transform.position.x, _movingBox1.transform.position.y, 0f);
                        _gameBoxTable.Swap(column, row, column2, row2);
                        // A clone dragged onto a box: after the swap the clone sits at the target,
                        // and PlaceBox puts a box of the neighbour's type there. _movingBox1 is
                        // then repointed at the new box. The clone branches do not call
                        // CompleteMove.
                        if (_movingBox1.GetComponent<BoxController>().Type == BoxTypeEnum.Clone && _movingBox2 != null)
                        {
                            _movingBox1.GetComponent<BoxController>().Clone();
                            PlaceBox(row2, column2, _movingBox2.GetComponent<BoxController>().Type, Arrow.None, false);
                            _movingBox1 = _gameBoxTable[row2][column2];
                        }
                        else if (_movingBox2 != null && _movingBox2.GetComponent<BoxController>().Type == BoxTypeEnum.Clone)
                        {
                            _movingBox2.GetComponent<BoxController>().Clone();
                            PlaceBox(row, column, _movingBox1.GetComponent<BoxController>().Type, Arrow.None, false);
                            _movingBox1 = _gameBoxTable[row][column];
                        }
                        else
                        {
                            CompleteMove();
                        }
                    }
                    #endregion
                }
                else if (GameHelper.Singleton.MovingBox && Input.touches[0].phase == TouchPhase.Ended)
                {
                    _movingBox1.transform.position = new Vector3(_movingBox1.transform.position.x, _movingBox1.transform.position.y, 0f);
                    // Asks the box to move by the offset from where it is now back to where the
                    // drag began. An uncommitted drag therefore returns both boxes to their cells.
                    var totalMove = _mb1OriginalPosition - _movingBox1.transform.position;
                    _movingBox1.GetComponent<BoxController>().Move(totalMove);


                    if (_movingBox2 != null)
                    {
                        totalMove = _mb2OriginalPosition - _movingBox2.transform.position;
                        _movingBox2.GetComponent<BoxController>().Move(totalMove);
                    }

                    // During a teleport MovingBox stays raised, so no new drag can start before
                    // the teleport animation ends.
                    if (!GameHelper.Singleton.Teleporting)
                    {
                        GameHelper.Singleton.MovingBox = false;
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so that other play modes can replace the solved-puzzle handling.
        /// </summary>
        protected virtual void GameEnded()
        {
            MessageBoxController.Show(MessageBoxIds.PuzzleSolved, MsgBoxButtons.OK, MessageBoxGameEndResponse);
        }

        /// <summary>
        /// Restores the x and y but forces z to 0, since the stored original still carries the
        /// lifted z of -1. The shake, sound and vibration signal the rejected move.
        /// </summary>
        private void ReturnBoxToOriginalPosition()
        {
            _movingBox1.transform.position = new Vector3(_mb1OriginalPosition.x, _mb1OriginalPosition.y, 0);
            _movingBox1.GetComponent<BoxController>().ResetMarkers();
            if (_movingBox2 != null)
            {
                _movingBox2.transform.position = _mb2OriginalPosition;
                _movingBox2.GetComponent<BoxController>().ResetMarkers();
            }

            iTween.ShakePosition(Camera.main.gameObject, new Vector3(.05f, .05f, 0), 1f);
            AudioHelper.Singleton.PlayShakeAudio();
            Handheld.Vibrate();
        }

        /// <summary>
        /// row + 1 is up; a y of exactly zero counts as down. The neighbour is read only when row2
        /// is on the board, so an edge drag leaves _movingBox2 null.
        /// </summary>
        private int MoveVertically(Vector3 totalMove, int row, int column)
        {
            GameObject secondBox = null;
            int row2 = row;
            int column2 = column;
            if (totalMove.y > 0)   //Up
            {
                row2 = row + 1;
            }
            else
            {
                row2 = row - 1;
            }

            if (row2 >= 0 && row2 < GameHelper.Singleton.Rows)
            {
                secondBox = _gameBoxTable[row2][column2];
            }

            _movingBox1.transform.position = _mb1OriginalPosition + new Vector3(0, totalMove.y, 0);
            // When the drag turns toward a different neighbour, the previous one is put back
            // before the new one's position is recorded.
            if (_movingBox2 != secondBox)
            {
                if (_movingBox2 != null)
                {
                    _movingBox2.transform.position = _mb2OriginalPosition;
                }

                _movingBox2 = secondBox;
                if (_movingBox2 != null)
                {
                    _mb2OriginalPosition = _movingBox2.transform.position;
                }
            }

            if (_movingBox2 != null && _movingBox2.GetComponent<BoxController>().Type != BoxTypeEnum.Bomb && _movingBox2.GetComponent<BoxController>().Type != BoxTypeEnum.Asteroid && _movingBox2.GetComponent<BoxController>().Type!=BoxTypeEnum.Magnet)
            {
                // Slides the neighbour toward the dragged box's start by the distance dragged.
                // Example: CellWidth 1 and y 0.3 place it 0.7 above the start, 0.3 closer than
                // before. This assumes the neighbour sits exactly one cell away.
                _movingBox2.transform.position = _mb1OriginalPosition + new Vector3(0, GameHelper.Singleton.CellWidth * Math.Sign(totalMove.y) - totalMove.y, 0);
            }

            // Past one cell, both boxes are clamped to the exact swapped positions so they cannot
            // overshoot.
            if (Math.Abs(totalMove.y) > GameHelper.Singleton.CellWidth)
            {
                _movingBox1.transform.position = _mb1OriginalPosition + new Vector3(0, Math.Sign(totalMove.y) * GameHelper.Singleton.CellWidth, 0);
                if (_movingBox2 != null)
                {
                    _movingBox2.transform.position = _mb1OriginalPosition;
                }
            }

            ResetMarkers(totalMove.y);

            return row2;
        }

        /// <summary>
        /// Same scheme as MoveVertically along columns: column + 1 is right, and an x of exactly
        /// zero counts as left.
        /// </summary>
        private int MoveHorizontally(Vector3 totalMove, int row, int column)
        {
            int row2 = row;
            int column2 = column;
            GameObject secondBox = null;
            if (totalMove.x > 0)    //right
            {
                column2 = column + 1;
            }
            else //left
            {
                column2 = column - 1;
            }

            if (column2 >= 0 && column2 < GameHelper.Singleton.Columns)
            {
                secondBox = _gameBoxTable[row2][column2];
            }

            _movingBox1.transform.position = _mb1OriginalPosition + new Vector3(totalMove.x, 0, 0);
            if (_movingBox2 != secondBox)
            {
                if (_movingBox2 != null)
                {
                    _movingBox2.transform.position = _mb2OriginalPosition;
                }

                _movingBox2 = secondBox;
                if (_movingBox2 != null)
                {
                    _mb2OriginalPosition = _movingBox2.transform.position;
                }
            }

            if (_movingBox2 != null && _movingBox2.GetComponent<BoxController>().Type != BoxTypeEnum.Bomb && _movingBox2.GetComponent<BoxController>().Type != BoxTypeEnum.Asteroid && _movingBox2.GetComponent<BoxController>().Type != BoxTypeEnum.Magnet)
            {
                // Neighbour offset mirrors the vertical case: with x 0.4 and CellWidth 1 it sits
                // 0.6 right of the dragged box's start.
                _movingBox2.transform.position = _mb1OriginalPosition + new Vector3(GameHelper.Singleton.CellWidth * Math.Sign(totalMove.x) - totalMove.x, 0, 0);
            }

            if (Math.Abs(totalMove.x) > GameHelper.Singleton.CellWidth)
            {
                _movingBox1.transform.position = _mb1OriginalPosition + new Vector3(Math.Sign(totalMove.x) * GameHelper.Singleton.CellWidth, 0, 0);
                if (_movingBox2 != null)
                {
                    _movingBox2.transform.position = _mb1OriginalPosition;
                }
            }

            ResetMarkers(totalMove.x);

            return column2;
        }

        private void ResetMarkers(float totalMove)
        {
            // Uses >= while the clamps use >, so a drag of exactly one cell also commits; the
            // boxes are already in place at that distance. Clearing MovingBox here is what lets
            // the Start Moving block in Play run in this same frame.
            if (Math.Abs(totalMove) >= GameHelper.Singleton.CellWidth)
            {
                _movingBox1.GetComponent<BoxController>().ResetMarkers();

                if (_movingBox2 != null)
                {
                    _movingBox2.GetComponent<BoxController>().ResetMarkers();
                }

                GameHelper.Singleton.MovingBox = false;
            }
        }

        private void ExplodeBomb(int row, int column, int row2, int column2)
        {
            // Saved before the cells are cleared, because SaveMove reads the box at the origin
            // cell.
            SaveMove(row, column, row2, column2);
            _gameBoxTable[row][column] = null;
            _gameBoxTable[row2][column2] = null;

            // Only the bomb plays its explosion; the neighbour is destroyed outright.
            _movingBox1.GetComponent<BoxController>().Explode();
            Destroy(_movingBox2);
            AudioHelper.Singleton.PlayExplodeAudio();
            CompleteMove();
        }

        private void SaveMove(int row, int column, int row2, int column2)
        {
            _gameBoxTable.ClearMoveArrows();
            // Only the Test scene marks the moved box with a direction arrow. A same-row move
            // points left when the column decreases and right otherwise; a row change points down
            // when the row decreases and up otherwise. Example: row 3 to row 2 gives arrow_down.
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Test)
            {
                if (row == row2)
                {
                    if (column > column2)
                    {
                        _gameBoxTable[row][column].GetComponent<BoxController>().MoveArrow = Arrow.arrow_left;
                    }
                    else
                    {
                        _gameBoxTable[row][column].GetComponent<BoxController>().MoveArrow = Arrow.arrow_right;
                    }
                }
                else if (row > row2)
                {
                    _gameBoxTable[row][column].GetComponent<BoxController>().MoveArrow = Arrow.arrow_down;
                }
                else
                {
                    _gameBoxTable[row][column].GetComponent<BoxController>().MoveArrow = Arrow.arrow_up;
                }

                SaveGame(_moves, _currentMove, false);
            }

            // Play saves under the puzzle name, Test saves without one, and PlayTutorial saves
            // nothing.
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Play)
            {
                SaveGame(_moves, _currentMove, false, _puzzleName);
            }
        }

        private IEnumerator PopCoroutine()
        {
            _popCoroutineStarted = true;
            // Drops boxes into gaps first, so matches formed by falling boxes are popped in the
            // loop below.
            var dropped = _gameBoxTable.FillInEmptySpace(_teleportationBoxes);
            if (dropped && !GameHelper.Singleton.BoxFlewAway)
            {
                do
                {
                    // The do-while always waits at least one 0.1 s step, giving the drop animation
                    // time to raise InTransfer before it is checked.
                    yield return new WaitForSeconds(.1f);
                }
                while (GameHelper.Singleton.InTransfer);
                AudioHelper.Singleton.PlayDropAudio();

                _gameBoxTable.ShowCrackedAndBrokenGlassBox();
            }

            // Repeats until Pop finds nothing more to remove; each round waits for the pop
            // animation, then refills, so chain reactions resolve in sequence.
            while (_gameBoxTable.Pop())
            {
                AudioHelper.Singleton.PlayDestroyAudio();
                do
                {
                    yield return new WaitForSeconds(.1f);
                }
                while (GameHelper.Singleton.Popping);

                dropped = _gameBoxTable.FillInEmptySpace(_teleportationBoxes);
                if (dropped && !GameHelper.Singleton.BoxFlewAway)
                {
                    do
                    {
                        yield return new WaitForSeconds(.1f);
                    }
                    while (GameHelper.Singleton.InTransfer);

                    AudioHelper.Singleton.PlayDropAudio();
                    _gameBoxTable.ShowCrackedAndBrokenGlassBox();
                }
            }

            // In the tutorial, the puzzle is reloaded after the board settles whenever moves
            // remain.
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.PlayTutorial && _currentMove>0)
            {
                LoadGame(ref _moves, ref _currentMove, _puzzleName);
            }

            // Cleared last, so UpdateInternal cannot start another run before this one has
            // finished.
            GameHelper.Singleton.Pop = false;
            _popCoroutineStarted = false;
        }

        protected virtual void OnButtonSelect(ButtonTypeEnum type)
        {
            if (type == ButtonTypeEnum.Stop)
            {
                GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Stop;
                // The stop button leaves the puzzle and opens the tutorial list.
                _mainButtonsController.TutorialsButtonClick();
            }
        }

        protected virtual void MessageBoxGameEndResponse(MessageBoxIds id,DialogResult btn)
        {
            MessageBoxController.Close();
            // Move counter and first-move flag are reset before the next tutorial loads. Without a
            // next tutorial, control returns to the tutorial list.
            _firstMoveMade = false;
            if (!string.IsNullOrEmpty(_currentGame.NextTutorialName))
            {
                _currentMove = 0;
                _puzzleName = _currentGame.NextTutorialName;
                LoadGame(ref _moves, ref _currentMove, _puzzleName);
            }
            else
            {
                GameHelper.Singleton.LoadedScene = SceneTypeEnum.Tutorials;
                _mainButtonsController.TutorialsButtonClick();
            }
        }

        protected void MessageBoxOKResponseRestart(MessageBoxIds id,DialogResult btn)
        {
            MessageBoxController.Close();

            // The failure flags are cleared before reloading; otherwise Play would show the same
            // message again on the next frame.
            GameHelper.Singleton.BoxFlewAway = false;
            GameHelper.Singleton.GlassBoxBroke = false;
            GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Test;
            // Evaluated before _currentMove is reset, so it reflects whether any move was made.
            bool noMovesUsed = _currentMove == _moves;
            _currentMove = 0;

            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.PlayTutorial)
            {
                // In the tutorial, a flown-away box or broken glass moves on to the next tutorial
                // when one exists; running out of moves, or a missing next tutorial, reloads the
                // current puzzle.
                if (!string.IsNullOrEmpty(_currentGame.NextTutorialName) && id != MessageBoxIds.ReachedMaxMoves)
                {
                    _puzzleName = _currentGame.NextTutorialName;
                    LoadGame(ref _moves, ref _currentMove, _puzzleName);
                }
                else if (!string.IsNullOrEmpty(_puzzleName))
                {
                    LoadGame(ref _moves, ref _currentMove, _puzzleName);
                }
            }
            else if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Play)
            {
                LoadGameData(ref _moves, ref _currentMove, _loadedPuzzle.Data);
            }
            else if (noMovesUsed)
            {
                _mainButtonsController.CreateButtonClick(_puzzleName);
            }
            else
            {
                LoadGame(ref _moves, ref _currentMove, null);
            }
        }

        /// <summary>
        /// Empty hook. Play calls it on every frame in which a failure condition holds.
        /// </summary>
        protected virtual void AddFailedPuzzleStat()
        {
        }
    }
}
