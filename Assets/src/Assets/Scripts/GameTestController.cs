/*
 * Lets an author test-play a puzzle they built and then upload it. Awake places a
 * background-cycling button and a hidden upload button. The upload button appears only after
 * GameEnded accepts a solve that used at least one move and the TestComplete box is closed.
 * Clicking it validates a name, serializes the game and sends it through puzzleProvider.AddPuzzle.
 * OnSavePuzzle handles the reply and is subscribed only while the controller is enabled.
 * Background changes are written at once to the local puzzle XML.
 */
using System;
using System.IO;
using Assets.Scripts.Providers;
using Entities;
using UnityEngine;

namespace Assets.Scripts
{
    public class GameTestController : GameTutorialController
    {
        /// <summary>
        /// Each field holds its prefab until Awake replaces it with the instantiated button.
        /// </summary>
        private GameObject CloudButton;
        private GameObject BgButton;

        #region Lifecycle methods

        protected override void AwakeInternal()
        {
            base.AwakeInternal();

            CloudButton = Resources.Load("Prefabs/Cloud", typeof (GameObject)) as GameObject;
            BgButton = Resources.Load("Prefabs/ChangeBG", typeof (GameObject)) as GameObject;

            float x;
            // Both buttons share the top row. BgButton sits at 1.5 scaled cell widths plus 2
            // spacings; CloudButton sits one more cell width and spacing to the right, at 2.5 and
            // 3.
            float y = GameHelper.Singleton.RightUpperCorner.y - GameHelper.Singleton.CellWidth/2 - GameHelper.Singleton.CellSpacing - GameHelper.Singleton.HeightOffset;
            Vector2 buttonPosition;
            x = GameHelper.Singleton.LeftLowerCorner.x + GameHelper.Singleton.CellWidth*GameHelper.Singleton.ToolBoxScaling*1.5f +
                GameHelper.Singleton.ToolsSpacing * 2;
            buttonPosition = new Vector2(x, y);
            BgButton = Instantiate(BgButton, buttonPosition,
                       Quaternion.identity);
            BgButton.gameObject.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale*GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale*GameHelper.Singleton.ToolBoxScaling, 0);
            BgButton.GetComponent<ButtonController>().OnSelect += OnButtonSelect;
            BgButton.transform.parent = transform;

            x = GameHelper.Singleton.LeftLowerCorner.x + GameHelper.Singleton.CellWidth * GameHelper.Singleton.ToolBoxScaling * 2.5f +
                GameHelper.Singleton.ToolsSpacing * 3;
            buttonPosition = new Vector2(x, y);
            CloudButton = Instantiate(CloudButton, buttonPosition,
                       Quaternion.identity);
            CloudButton.gameObject.transform.localScale = new Vector3(GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, GameHelper.Singleton.BoxScale * GameHelper.Singleton.ToolBoxScaling, 0);
            CloudButton.GetComponent<ButtonController>().OnSelect += OnButtonSelect;
            CloudButton.transform.parent = transform;

            // Upload stays hidden until a test solve finishes in MessageBoxGameEndResponse.
            CloudButton.SetActive(false);
        }

        protected override void StartInternal()
        {
            base.StartInternal();

        }

        protected override void OnEnableInternal()
        {
            base.OnEnableInternal();

            _movesController.SetActive(true);
            // Hidden again on each enable, so an earlier test's upload button doesn't carry over.
            CloudButton.SetActive(false);
            GameHelper.Singleton.LoadedScene = SceneTypeEnum.Test;
            // Paired with the removal in OnDisableInternal, so only an active test handles save
            // replies.
            puzzleProvider.onAddPuzzleCallback += OnSavePuzzle;
        }

        protected override void OnDisableInternal()
        {
            puzzleProvider.onAddPuzzleCallback -= OnSavePuzzle;
            base.OnDisableInternal();
        }

        protected override void UpdateInternal()
        {
            base.UpdateInternal();

        }
        #endregion

        /// <summary>
        /// Jumps the move counter straight to the requested value and reloads from the in-memory
        /// game.
        /// </summary>
        public override void MovesIncremented(int moves)
        {
            // Not the tutorial's reload of the named file, which holds none of the test's moves.
            _currentMove = moves;
            _doNotReloadBg = true;
            LoadGame(ref _moves, ref _currentMove, null);
            // After the reload, the last GameMoves entry is removed, but at least one entry is
            // always kept.
            if(_currentGame.GameMoves.Count > 1)
            _currentGame.GameMoves.RemoveAt(_currentGame.GameMoves.Count - 1);
        }

        protected override void OnButtonSelect(ButtonTypeEnum type)
        {
            // All three buttons are turned off before the click is handled.
            _stopButton.GetComponent<ButtonController>().TurnOff();
            CloudButton.GetComponent<ButtonController>().TurnOff();
            BgButton.GetComponent<ButtonController>().TurnOff();
            switch (type)
            {
                case ButtonTypeEnum.ChangeBG:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.ChangeBG;
                    ChangeBg();
                    break;
                case ButtonTypeEnum.Stop:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Stop;
                    _mainButtonsController.CreateButtonClick(_puzzleName, false);
                    break;
                case ButtonTypeEnum.Cloud:
                    GameHelper.Singleton.SelectedButton = ButtonTypeEnum.Cloud;
                    // A puzzle that already has a name skips the prompt and is saved as if OK was
                    // pressed with that name.
                    if (!String.IsNullOrEmpty(_puzzleName))
                    {
                        MessageBoxSaveResponse(MessageBoxIds.PuzzleNameRequired, DialogResult.YES_OK, _puzzleName);
                    }
                    else
                        MessageBoxController.ShowInput(MessageBoxIds.PuzzleNameRequired, "Please enter puzzle name.",
                                                       MessageBoxSaveResponse);
                    break;
            }
        }

        /// <summary>
        /// Callback invoked after save puzzle
        /// </summary>
        /// <param name="response"></param>
        private void OnSavePuzzle(Response response)
        {
            // On a quota error the player gets an OK box. Any other failure re-opens the name
            // prompt with the server message, which re-enters MessageBoxSaveResponse.
            if (!response.Success)
            {
                if (response.StatusCode == Entities.ResponseStatusCode.MaximumPuzzleQuotaReached)
                    MessageBoxController.Show(MessageBoxIds.NoMoreSlotsAvailable, MsgBoxButtons.OK,
                                              MessageBoxOKResponse, true);
                else
                    MessageBoxController.ShowInput(MessageBoxIds.SaveResponse, response.Message, MessageBoxSaveResponse);
            }
            else 
            {
                //check for previous saved game
                if (!String.IsNullOrEmpty(_puzzleName))
                {
                    // After a successful upload, the local draft saved by SaveGameBg under this
                    // name is removed, then the edit screen opens.
                    string path = Path.Combine(GameHelper.Singleton.PuzzlePath, String.Format("puzzle_{0}.xml", _puzzleName));
                    if (File.Exists(path)) File.Delete(path);
                }
                _mainButtonsController.EditButtonClick(true);
                MessageBoxController.Show(MessageBoxIds.SaveError, response.Message, MsgBoxButtons.OK,
                                          MessageBoxOKResponse, true);
            }
        }

        protected override void MessageBoxGameEndResponse(MessageBoxIds id, DialogResult btn)
        {
            // The only place the upload button is revealed.
            CloudButton.SetActive(true);
            AnimateCloud();
            MessageBoxController.Close();
        }

        private void AnimateCloud()
        {
            // Scales the button to 1.2 times BoxScale over half a second and ping-pongs it once.
            LeanTween.scale(CloudButton, new Vector3(GameHelper.Singleton.BoxScale*1.2f, GameHelper.Singleton.BoxScale*1.2f), .5f).setLoopPingPong(1);
        }

        protected override void GameEnded()
        {
            // Equal values mean the puzzle counted as solved without any move. That is rejected,
            // and the player is sent back to the create screen. Otherwise uploading is allowed and
            // TestComplete leads to MessageBoxGameEndResponse.
            if (_moves == _currentMove)
            {
                MessageBoxController.Show(MessageBoxIds.GameMustBeSolvedWithAtLeast1Move, MsgBoxButtons.OK,
                                          delegate
                                              {
                                                  MessageBoxController.Close();
                                                  _mainButtonsController.CreateButtonClick(_puzzleName, false);
                                              }, true);
            }
            else
            {
                _canUploadGame = true;
                _movesController.SetActive(false);
                MessageBoxController.Show(MessageBoxIds.TestComplete, MsgBoxButtons.OK, MessageBoxGameEndResponse, true);          
            }
        }

        private void MessageBoxSaveResponse(MessageBoxIds id, DialogResult btn, string input)
        {
            MessageBoxController.Close();
            //check for specials
            string specialCharacters = "!\'#^+$%&/{([)]=}?*\\-_@`~,;<>|:";
            // Any button other than OK just closes the box. The checks run in order: empty,
            // special characters, then length. For example, "My-Puzzle" fails on '-', and "Level
            // 7" passes, because space is not in the set and it has 7 characters.
            if (btn == DialogResult.YES_OK)
            {
                if (String.IsNullOrEmpty(input))
                {
                    MessageBoxController.ShowInput(MessageBoxIds.PuzzleNameCannotBeEmpty, "Name cannot be empty.",
                                                  MessageBoxSaveResponse);
                }
                else if (input.IndexOfAny(specialCharacters.ToCharArray()) > -1)
                {   
                    MessageBoxController.ShowInput(MessageBoxIds.PuzzleNameCannotContainSpecialCharacters,
                                                  MessageBoxSaveResponse);
                }
                else if (input.Length > 15)
                {
                    // Names over 15 characters are refused; "a_very_long_name" reports the
                    // special-character error first because of '_'.
                    MessageBoxController.ShowInput(MessageBoxIds.PuzzleNameCharacterLimit,
                                                  MessageBoxSaveResponse);
                }
                else
                {
                    // The name is stored before the upload, so OnSavePuzzle deletes the draft file
                    // for this name and later SaveGameBg calls use it.
                    _firstMoveMade = false;
                    _puzzleName = input;
                    string gameString = SaveGameAsString(_moves, _currentMove);
                    puzzleProvider.AddPuzzle(input, gameString, _puzzleName);
                }
            }
        }

        private void ChangeBg()
        {
            // Cycles through the backgrounds; with 3 backgrounds, index 2 wraps to 0. The new
            // index is saved at once.
            _backgrounds[_currentGame.BackgroundIndex].SetActive(false);
            if (_currentGame.BackgroundIndex + 1 == _backgrounds.Count)
            {
                _currentGame.BackgroundIndex = 0;
            }
            else
                _currentGame.BackgroundIndex++;
            _backgrounds[_currentGame.BackgroundIndex].SetActive(true);
            SaveGameBg();
        }

        private void SaveGameBg()
        {
            // A puzzle without a name uses a shared default file. A named one gets its own file,
            // the same path OnSavePuzzle deletes after a successful upload.
            string gameXmlFile = "puzzle_game.xml";
            if (!String.IsNullOrEmpty(_puzzleName))
            {
                gameXmlFile = String.Format("puzzle_{0}.xml", _puzzleName);
            }
            string path = Path.Combine(GameHelper.Singleton.PuzzlePath, gameXmlFile);
            XmlSerializerWrapper.SerializeToXml(_currentGame, path);
        }
    }
}
