/*
 * Shows a popup for earned points, earned items or retention points. Each Show method activates
 * the object, plays the drone audio and records which sub-canvas ShowCanvas should enable. Items
 * and retention popups set GameHelper.MsgBox, which blocks box and button taps until the popup is
 * tapped. A tap destroys the popup. The arrow clicks cycle through earned items with wrap-around.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class DroneMessengerController : MonoBehaviour
    {
        public GameObject _itemsEarnedCanvas;
        public Text _itemsEarnedTxt;
        public GameObject _buttonsCanvas;
        public SpriteRenderer _item;

        public GameObject _pointsEarnedCanvas;
        public Text _pointsTxt;

        public GameObject _retnetionPointsCanvas;
        public Text _retentionPointsTxt;

        public GameObject _canvas;

        /// <summary>
        /// Set only by ShowItemsEarned; the arrow clicks need it to be set first.
        /// </summary>
        List<BoxTypeEnum> _earnedBoxes;

        /// <summary>
        /// Starts at 0 and is not reset by ShowItemsEarned.
        /// </summary>
        int _earnedBoxIndex;

        ShowCanvasEnum _showCanvas;

        public void ShowPointsEarned(decimal points)
        {
            gameObject.SetActive(true);

            AudioHelper.Singleton.PlayDroneMessengerAudio();

            _showCanvas = ShowCanvasEnum.PointsEarned;
            _pointsTxt.text = points.ToString();
        }

        public void ShowItemsEarned(List<BoxTypeEnum> itemsEarned)
        {
            gameObject.SetActive(true);

            AudioHelper.Singleton.PlayDroneMessengerAudio();

            _showCanvas = ShowCanvasEnum.ItemsEarned;
            _earnedBoxes = itemsEarned;
            // One item gives "1 new item earned"; three give "3 new items earned". The list must
            // hold at least one item, because the next line reads index 0.
            _itemsEarnedTxt.text = String.Format("{0} new item{1} earned", itemsEarned.Count, itemsEarned.Count > 1 ? "s" : string.Empty);
            // Loads the sprite from Resources at Images/Blocks/ followed by the enum name.
            _item.sprite = Resources.Load(String.Format("Images/Blocks/{0}", itemsEarned[0].ToString()), typeof(Sprite)) as Sprite;
            GameHelper.Singleton.MsgBox = true;
        }

        public void ShowRetentionPoints(int points)
        {
            gameObject.SetActive(true);

            AudioHelper.Singleton.PlayDroneMessengerAudio();

            _showCanvas = ShowCanvasEnum.RetentionPoints;
            _retentionPointsTxt.text = points.ToString();
            GameHelper.Singleton.MsgBox = true;
        }

        public void LeftArrowClick()
        {
            // Wraps backward: with 3 items, index 0 goes to 2.
            if (_earnedBoxIndex == 0)
            {
                _earnedBoxIndex = _earnedBoxes.Count - 1;
            }
            else
            {
                _earnedBoxIndex--;
            }

            _item.sprite = Resources.Load(String.Format("Images/Blocks/{0}", _earnedBoxes[_earnedBoxIndex].ToString()), typeof(Sprite)) as Sprite;
        }

        public void RightArrowClick()
        {
            // Wraps forward: with 3 items, index 2 goes to 0.
            if (_earnedBoxIndex == _earnedBoxes.Count - 1)
            {
                _earnedBoxIndex = 0;
            }
            else
            {
                _earnedBoxIndex++;
            }

            _item.sprite = Resources.Load(String.Format("Images/Blocks/{0}", _earnedBoxes[_earnedBoxIndex].ToString()), typeof(Sprite)) as Sprite;
        }

        public void ShowCanvas()
        {
            if (_showCanvas == ShowCanvasEnum.PointsEarned)
            {
                _pointsEarnedCanvas.SetActive(true);
            }
            else if (_showCanvas == ShowCanvasEnum.ItemsEarned)
            {
                // The arrow buttons appear only when there is more than one item to cycle.
                if (_earnedBoxes.Count > 1)
                {
                    _buttonsCanvas.SetActive(true);
                }

                _itemsEarnedCanvas.SetActive(true);
            }
            else
            {
                _retnetionPointsCanvas.SetActive(true);
            }

            // The canvas is bound to the main camera each time it is shown.
            _canvas.GetComponent<Canvas>().worldCamera = Camera.main;
            _canvas.SetActive(true);
        }

        public void OnMouseDown()
        {
            // The points popup never set MsgBox, so it leaves the flag as it is.
            if (_showCanvas != ShowCanvasEnum.PointsEarned)
                {
                    GameHelper.Singleton.MsgBox = false;
                }
            Destroy(gameObject);
        }
    }
}
