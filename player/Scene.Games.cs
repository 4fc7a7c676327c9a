// The console player's scene (see Scene.cs): the four game screens and the prefabs they load: the boxes,
// the grid cell, the tool buttons, the ground and the backgrounds.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts;
using UnityEngine;

namespace Player
{
    public partial class Scene
    {
        /// <summary>The box prefabs, one a box type, as Resources hands them out.</summary>
        public List<GameObject> BoxPrefabs;

        /// <summary>
        /// Must run after BuildCore, which creates the four game screens, and before BuildLists,
        /// whose puzzle rows hand BoxPrefabs to their screenshot controllers. Load keeps this
        /// order.
        /// </summary>
        void BuildGames()
        {
            // Each game screen gets its own controller. These screens are root objects made with
            // Obj, not UI children of the Canvas, and BuildCore leaves them inactive.
            CreateScreen.AddComponent<GameCreateController>();
            TutorialScreen.AddComponent<GameTutorialController>();
            PlayScreen.AddComponent<GamePlayController>();
            TestScreen.AddComponent<GameTestController>();
            // Every game screen gets a separate moves counter, so the four counters never share a
            // panel or a controller.
            foreach (var screen in new[] { CreateScreen, TutorialScreen, PlayScreen, TestScreen }) Moves(screen);

            // Builds one box prefab per BoxTypeEnum value except ProVersion and Container, in the
            // order Enum.GetValues returns them (sorted by underlying value), and registers each
            // under "Prefabs/" plus the type name. For example, Red becomes "Prefabs/Red". The
            // same list object is later shared by every screenshot controller.
            BoxPrefabs = Enum.GetValues(typeof(BoxTypeEnum)).Cast<BoxTypeEnum>().Where(t => t != BoxTypeEnum.ProVersion && t != BoxTypeEnum.Container)
                .Select(t => Prefab("Prefabs/" + t, Box(t))).ToList();
            // The grid cell is a plain sprite with a collider so it can be tapped, and a
            // BoxController typed Grid. It gets none of the children or clips that Box adds.
            var grid = Prefab("Prefabs/Grid", Obj("Grid"));
            grid.AddComponent<SpriteRenderer>().sprite = Art("Grid");
            grid.AddComponent<BoxCollider2D>();
            grid.AddComponent<BoxController>().Type = BoxTypeEnum.Grid;
            // ScrollDot and ground carry only a sprite renderer, with no collider or script.
            Prefab("Prefabs/ScrollDot", Obj("ScrollDot")).AddComponent<SpriteRenderer>().sprite = Art("ScrollDot");
            Prefab("Prefabs/ground", Obj("ground")).AddComponent<SpriteRenderer>().sprite = Art("ground");
            // The prefab and sprite name can differ from the button type: "Trash" maps to Delete
            // and "Hint" maps to Tip. Renaming an entry changes both its resource path and its
            // sprite name.
            foreach (var (name, type) in new[] { ("Move", ButtonTypeEnum.Move), ("Trash", ButtonTypeEnum.Delete), ("Test", ButtonTypeEnum.Test),
                ("Save", ButtonTypeEnum.Save), ("Stop", ButtonTypeEnum.Stop), ("Cloud", ButtonTypeEnum.Cloud), ("ChangeBG", ButtonTypeEnum.ChangeBG), ("Hint", ButtonTypeEnum.Tip) })
            {
                // Each tool button gets a sprite, a collider for taps, and a ButtonController
                // carrying its type.
                var button = Prefab("Prefabs/" + name, Obj(name));
                button.AddComponent<SpriteRenderer>().sprite = Art(name);
                button.AddComponent<BoxCollider2D>();
                button.AddComponent<ButtonController>().Type = type;
            }
            foreach (var name in new[] { "Serenity", "Moon", "JungleStorm" })
            {
                // Registered under "Prefabs/Backgrounds/Background_" plus the name. The sprite
                // here is named only by the bare name, such as "Moon".
                var background = Prefab("Prefabs/Backgrounds/Background_" + name, Obj("Background_" + name));
                background.AddComponent<SpriteRenderer>().sprite = Art(name);
                // Each background carries a child UI object named "Canvas" with a Canvas
                // component.
                Ui("Canvas", background).AddComponent<Canvas>();
            }
        }

        /// <summary>The moves counter: its panel with the count, minus and plus (the editor) and back (a game).</summary>
        static void Moves(GameObject screen)
        {
            // The counter is a UI child of the game screen, with its own Canvas.
            var moves = Ui("Moves", screen);
            moves.AddComponent<Canvas>();
            var controller = moves.AddComponent<MovesController>();
            controller.panel = Ui("Panel", moves);
            controller.mainText = Label("Count", controller.panel);
            // All three buttons call the same ButtonClickEvent and are told apart by their
            // argument: Minus passes 0, Plus passes 1 and Back passes 2. For example, a Plus tap
            // calls ButtonClickEvent with 1.
            controller.minusButton = Btn("Minus", controller.panel, controller, "ButtonClickEvent", 0).gameObject;
            controller.plusButton = Btn("Plus", controller.panel, controller, "ButtonClickEvent", 1).gameObject;
            controller.backButton = Btn("Back", controller.panel, controller, "ButtonClickEvent", 2).gameObject;
        }

        /// <summary>
        /// A box of the type: child 0 is what PlaceBox hides, child 1 the crack it shows on a cracked box; the
        /// other children are the ones the scripts find by name. Its clips are the ones DestroyCoroutine waits on.
        /// </summary>
        static GameObject Box(BoxTypeEnum type)
        {
            var box = Obj(type.ToString());
            box.AddComponent<SpriteRenderer>().sprite = Art(type.ToString());
            box.AddComponent<BoxCollider2D>();
            // Idle has length 0, and the three effect clips each last half a second with no
            // events. The animator is a component on the box itself, not a child, so it does not
            // shift the child indices.
            Anim(box, ("Idle", 0f, null), ("BoxBurstAnimation", 0.5f, null), ("BombExplosionAnimation", 0.5f, null), ("CloneAnim", 0.5f, null));
            var controller = box.AddComponent<BoxController>();
            controller.Type = type;
            // Indicator and Crack must be the first two children created, because the scripts
            // reach them as child 0 and child 1. Adding any child above them would break those
            // lookups. All four state overlays start inactive.
            Obj("Indicator", box, false).AddComponent<SpriteRenderer>();
            Obj("Crack", box, false).AddComponent<SpriteRenderer>();
            Obj("Broken", box, false).AddComponent<SpriteRenderer>();
            Obj("Lock", box, false).AddComponent<SpriteRenderer>();
            // The shatter effect is an active child with its own animator and a single half-second
            // clip.
            Anim(Obj("ShatterAnimation", box), ("Shatter", 0.5f, null));
            // Only Police boxes get a Levitation child and only Teleportation boxes get a warp
            // child. Both are active, unlike the state overlays.
            if (type == BoxTypeEnum.Police) Obj("Levitation", box).AddComponent<SpriteRenderer>();
            if (type == BoxTypeEnum.Teleportation) Obj("warp", box).AddComponent<SpriteRenderer>();
            // The "Owned" label sits on an inactive canvas, so it is hidden until a script
            // activates it.
            Label("Owned", Ui("Canvas", box, false).AddComponent<Canvas>().gameObject, "Owned");
            // Red boxes alone carry an inactive Purple variant, which has its own sprite and its
            // own hidden "Owned" label.
            if (type == BoxTypeEnum.Red)
            {
                var purple = Obj("Purple", box, false);
                purple.AddComponent<SpriteRenderer>().sprite = Art("Purple");
                Label("Owned", Ui("Canvas", purple, false).AddComponent<Canvas>().gameObject, "Owned");
            }
            // Each of the four arrows gets its own controller type, and each arrow is inactive at
            // the start.
            Arrow<ArrowLeftController>(box, Assets.Scripts.Arrow.arrow_left);
            Arrow<ArrowRightController>(box, Assets.Scripts.Arrow.arrow_right);
            Arrow<ArrowUpController>(box, Assets.Scripts.Arrow.arrow_up);
            Arrow<ArrowDownController>(box, Assets.Scripts.Arrow.arrow_down);
            return box;
        }

        /// <summary>
        /// The controller type is generic so one helper serves all four directions. The child's
        /// name and its sprite name both come from the Arrow value's ToString, so they always
        /// match.
        /// </summary>
        static void Arrow<T>(GameObject box, Arrow arrow) where T : MonoBehaviour
        {
            var go = Obj(arrow.ToString(), box, false);
            go.AddComponent<SpriteRenderer>().sprite = Art(arrow.ToString());
            go.AddComponent<T>();
        }
    }
}
