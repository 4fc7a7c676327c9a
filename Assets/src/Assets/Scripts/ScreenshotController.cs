/*
 * Draws a static preview of a puzzle from its XML data. The first box prefab's sprite width and
 * the panel's RectTransform size are used to work out a cell size, the horizontal gaps and a scale
 * factor. Then a clone of the matching prefab is placed for every box in the puzzle's first move.
 * The clones are left inert: their controller is disabled and their first child is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class ScreenshotController : MonoBehaviour
    {
        #region Public Variables
        /// <summary>
        /// Prefabs matched by their BoxController.Type. The first entry's sprite width is taken as
        /// the reference size for scaling.
        /// </summary>
        public List<GameObject> Boxes;
        public List<Sprite> Backgrounds;
        #endregion

        #region Private Variables
        private float _boxScale;
        private float _cellWidth, _spacing;
        #endregion

        #region Unity Default Methods
        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Puts boxes on the board on top of whatever this object already contains, and reads the
        /// grid size from GameHelper.Singleton.
        /// </summary>
        public void LoadScreenshot(string puzzleData)
        {
            float boxPrefabSize = Boxes.ElementAt(0).gameObject.GetComponent<SpriteRenderer>().bounds.size.x;
            // Cells are square and fill the full height. For example, a height of 600 with 6 rows
            // gives a cell width of 100.
            _cellWidth = GetComponent<RectTransform>().rect.height / GameHelper.Singleton.Rows;
            // The leftover width is split into Columns + 1 equal gaps. With a width of 800 and 6
            // columns of 100, this gives (800 - 600) / 7, about 28.57.
            _spacing = (GetComponent<RectTransform>().rect.width - _cellWidth * GameHelper.Singleton.Columns) / (GameHelper.Singleton.Columns + 1);
            _boxScale = _cellWidth / boxPrefabSize;
            Game gameData = new Game();

            if (puzzleData != null)
                gameData = XmlSerializerWrapper.DeserializeToObject<Game>(puzzleData);

            GetComponent<Image>().sprite = Backgrounds[gameData.BackgroundIndex];

            // Only the first move is shown.
            GameMove gameMove = gameData.GameMoves[0];

            #region Fill up boxes
            foreach (Box box in gameMove.GameBoxes)
                PlaceBox(box.Row, box.Column, box.Type);
            #endregion

            #region Fill up teleported boxes
            foreach (Box box in gameMove.TeleportationBoxes)
                PlaceBox(box.Row, box.Column, box.Type);
            #endregion
        }

        private void PlaceBox(int row, int column, BoxTypeEnum type)
        {
            // Works in coordinates centered on the panel. Using the example above, column 0 gives
            // 50 + 0 + 28.57 - 400 = -321.43.
            float x = _cellWidth / 2 + column * _cellWidth + (column + 1) * _spacing - GetComponent<RectTransform>().rect.width / 2;
            // Rows count up from the bottom edge with no vertical gaps. Row 0 gives 50 - 300 =
            // -250.
            float y = _cellWidth / 2 + row * _cellWidth - GetComponent<RectTransform>().rect.height / 2;
            // Teleportation boxes get z = 1, which sets them apart in depth from ordinary boxes in
            // the same cell.
            float z = (type == BoxTypeEnum.Teleportation ? 1 : 0);
            Vector3 newPosition = new Vector3(x, y, z);
            // The first prefab whose type matches is used. If no prefab has the type, nothing is
            // placed for that box.
            GameObject box = Boxes.Where(boxObject => boxObject.GetComponent<BoxController>().Type == type).FirstOrDefault();
            if (box != null)
            {
                GameObject boxClone = Instantiate(box.gameObject, new Vector3(0f, 0f, 0f), this.transform.rotation);
                // The clone is named with a 1-based position, so row 0, column 2 becomes " 1x3"
                // after the prefab name.
                boxClone.name = box.name + $" {row + 1}x{column + 1}";
                boxClone.transform.SetParent(this.transform);
                boxClone.transform.localScale = new Vector3(_boxScale, _boxScale);

                BoxController bc = boxClone.gameObject.GetComponent(typeof(BoxController)) as BoxController;
                bc.isGameBox = true;
                bc.isLocked = false;

                // Disable the first child of this box
                if (bc.transform.childCount > 0)
                {
                    GameObject child = bc.transform.GetChild(0).gameObject;
                    child.SetActive(false);
                }

                boxClone.transform.localPosition = newPosition;
                // Disables the controller so the preview box stays static.
                bc.enabled = false;
            }
        }
        #endregion
    }
}
