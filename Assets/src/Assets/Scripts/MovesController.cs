/*
 * Drives the moves panel: the number shown in mainText is the move count, changed by minus, plus
 * and back buttons. In play mode only the back button shows; otherwise only minus and plus show.
 * After each click the new count goes to whichever game controller sits on the parent object. The
 * text itself is the working value, read back with Convert.ToInt32 on every change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class MovesController : MonoBehaviour
    {
        public GameObject panel;
        public Text mainText;
        public GameObject minusButton;
        public GameObject plusButton;
        public GameObject backButton;
        /// <summary>
        /// Upper limit for the back button; set by SetTotalMoves and, in the Create scene, by each
        /// click.
        /// </summary>
        private int _totalMoves = 0;

        void Start()
        {
            SetColors();
        }

        void Update()
        {

        }

        private void SetColors()
        {
            minusButton.GetComponent<Image>().color = ColorHelper.Singleton.Color5;
            plusButton.GetComponent<Image>().color = ColorHelper.Singleton.Color5;
            backButton.GetComponent<Image>().color = ColorHelper.Singleton.Color5;
            mainText.color = ColorHelper.Singleton.TextColor;

        }

        public void SetTotalMoves(int moves)
        {
            _totalMoves = moves;
            mainText.text = moves.ToString();
        }

        public void Decrement()
        {
            // Reads the current count from the text, so the text must hold a plain integer;
            // Decrement has no lower bound.
            int moves = Convert.ToInt32(mainText.text);
            moves--;
            mainText.text = moves.ToString();
        }

        public void SwitchPlayMode(bool on)
        {
            backButton.SetActive(on);
            minusButton.SetActive(!on);
            plusButton.SetActive(!on);
        }

        public void SetActive(bool on)
        {
            panel.SetActive(on);
        }

        public void ButtonClickEvent(int btn)
        {
            // Clicks are ignored while a transfer is in progress.
            if (GameHelper.Singleton.InTransfer)
                return;

            var moves = Convert.ToInt32(mainText.text);

            // Minus and plus keep the count within 1 to 7; back may raise it only up to
            // _totalMoves, e.g. 3 of 5 becomes 4 and 5 stays 5.
            if (btn == 0) //minus
            {
                if (moves > 1) moves--;
            } else if (btn == 1) //plus
            {
                if (moves < 7) moves++;
            } else if (btn == 2) //back
            {
                if (moves < _totalMoves) moves++;
            }

            mainText.text = moves.ToString();

            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Create)
            {
                // While creating a level the chosen count also becomes the limit for back.
                _totalMoves = moves;
            }

            // Tries the controller types in turn; if none is on the parent, controller stays null
            // and the call below throws.
            var controller = transform.parent.GetComponent<GameCreateController>() as GameBaseController;
            
            if (controller == null)
            {
                controller = transform.parent.GetComponent<GameTutorialController>();
            }
            
            if (controller == null)
            {
                controller = transform.parent.GetComponent<GamePlayController>();
            }

            if (controller == null)
            {
                controller = transform.parent.GetComponent<GameTestController>();
            }

            controller.MovesIncremented(moves);
        }
    }
}
