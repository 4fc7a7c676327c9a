// The console player's scene (see Scene.cs): the prefabs that the scripts load from Resources for
// message boxes, the spinner and the drone messenger.
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public partial class Scene
    {
        /// <summary>
        /// Three message-box prefabs are built, one per DialogType, plus the spinner and the drone.
        /// The scripts load all of them from Resources by these paths.
        /// </summary>
        void BuildPrefabs()
        {
            Prefab("Prefabs/MSG", MessageBox("MSG", DialogType.Info));
            Prefab("Prefabs/INPUTMSG", MessageBox("INPUTMSG", DialogType.Input));
            Prefab("Prefabs/RATEMSG", MessageBox("RATEMSG", DialogType.Rating));

            // The spinner is a parentless UI root with a Spinner script and a "..." label.
            var spinner = Ui("Spinner", null);
            spinner.AddComponent<Spinner>();
            Label("Text", spinner, "...");
            Prefab("Prefabs/Spinner", spinner);

            Prefab("Prefabs/DroneMessenger", DroneMessenger());
        }

        /// <summary>Child 0 blocks the screen, child 1 is the sliding MSG_PANEL with the text and the buttons.</summary>
        static GameObject MessageBox(string name, DialogType type)
        {
            // Creation order sets the child indices: BlockPanel must be made before MSG_PANEL to
            // be child 0. The other parts go inside MSG_PANEL, so they do not shift either index.
            var root = Ui(name, null);
            root.AddComponent<Canvas>();
            var box = root.AddComponent<MessageBoxController>();
            box.dialogType = type;
            box.canvasRect = (RectTransform)root.transform;
            box.blockPanel = Img("BlockPanel", root).gameObject;
            var panel = Img("MSG_PANEL", root);
            panel.gameObject.AddComponent<MessageBoxScreenAdjuster>();
            box.mainPanel = (RectTransform)panel.transform;
            box.backgroundImg = panel;
            box.captionImg = Img("Caption", panel.gameObject);
            box.captionText = Label("Text", box.captionImg.gameObject);
            box.iconImg = Img("Icon", panel.gameObject);
            box.mainText = Label("Message", panel.gameObject);
            // Only the Input dialog gets an InputField. For the other dialog types, inputField
            // stays unset.
            if (type == DialogType.Input) box.inputField = Field("InputField", panel.gameObject);
            if (type == DialogType.Rating)
            {
                box.star = Art("star");
                box.star_empty = Art("star_empty");
                box.stars = new Button[5];
                // Each star button passes its zero-based index to StarClick. For example, Star3
                // passes 2. All five stars start with the empty-star sprite.
                for (int i = 0; i < 5; i++)
                {
                    box.stars[i] = Btn("Star" + (i + 1), panel.gameObject, box, "StarClick", i);
                    box.stars[i].GetComponent<Image>().sprite = box.star_empty;
                }
            }
            // Yes passes DialogResult.YES_OK cast to int and No passes DialogResult.NO, both to
            // ButtonClickEvent. An Info box labels Yes as "OK".
            var yes = Btn("Yes", panel.gameObject, box, "ButtonClickEvent", (int)DialogResult.YES_OK);
            Label("Text", yes.gameObject, type == DialogType.Info ? "OK" : "Yes");
            box.btnYesImg = yes.GetComponent<Image>();
            var no = Btn("No", panel.gameObject, box, "ButtonClickEvent", (int)DialogResult.NO);
            Label("Text", no.gameObject, "No");
            box.btnNoImg = no.GetComponent<Image>();
            // A Rating box hides both buttons, so it is answered through its stars.
            if (type == DialogType.Rating) { yes.gameObject.SetActive(false); no.gameObject.SetActive(false); }
            // Cancel is only an inactive image with no Button, so it takes no clicks as built.
            box.btnCancelImg = Img("Cancel", panel.gameObject, false);
            // Each box carries its own EventSystem child, inactive, beside the scene's main one.
            box.eventer = Obj("EventSystem", root, false);
            box.eventer.AddComponent<UnityEngine.EventSystems.EventSystem>();
            return root;
        }

        /// <summary>Inactive; its clip ends with the ShowCanvas event; a tap on its collider dismisses it.</summary>
        static GameObject DroneMessenger()
        {
            // The drone root has no parent and starts inactive. It sits at z = -5, between the
            // camera at -10 and the sprites at 0.
            var root = Obj("DroneMessenger", null, false);
            root.transform.position = new Vector3(0, 0, -5);
            var drone = root.AddComponent<DroneMessengerController>();
            root.AddComponent<SpriteRenderer>();
            root.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
            // DroneFlyIn lasts 1 second and fires ShowCanvas at exactly 1 second, its last frame.
            Anim(root, ("DroneFlyIn", 1f, new (float, string, int?)[] { (1f, "ShowCanvas", null) }));
            drone._item = Obj("Item", root).AddComponent<SpriteRenderer>();
            // The canvas and each of its four sections start hidden. The drone script turns on
            // only the sections it needs.
            drone._canvas = Ui("Canvas", root, false);
            drone._canvas.AddComponent<Canvas>();
            drone._pointsEarnedCanvas = Ui("PointsEarned", drone._canvas, false);
            Label("Caption", drone._pointsEarnedCanvas, "Points earned");
            drone._pointsTxt = Label("Points", drone._pointsEarnedCanvas);
            drone._itemsEarnedCanvas = Ui("ItemsEarned", drone._canvas, false);
            drone._itemsEarnedTxt = Label("Text", drone._itemsEarnedCanvas);
            drone._buttonsCanvas = Ui("Arrows", drone._canvas, false);
            Btn("Left", drone._buttonsCanvas, drone, "LeftArrowClick");
            Btn("Right", drone._buttonsCanvas, drone, "RightArrowClick");
            // The field name _retnetionPointsCanvas is used exactly as the
            // DroneMessengerController declares it.
            drone._retnetionPointsCanvas = Ui("RetentionPoints", drone._canvas, false);
            Label("Caption", drone._retnetionPointsCanvas, "Points for playing day after day");
            drone._retentionPointsTxt = Label("Points", drone._retnetionPointsCanvas);
            return root;
        }
    }
}
