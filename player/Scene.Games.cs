// The console player's scene (see Scene.cs): the four game screens and the prefabs they load: the boxes,
// the grid cell, the tool buttons, the ground and the backgrounds.
using System;
using Assets.Scripts;
using UnityEngine;

namespace Player
{
    public partial class Scene
    {
        void BuildGames()
        {
            foreach (BoxTypeEnum type in Enum.GetValues(typeof(BoxTypeEnum)))
                if (type != BoxTypeEnum.ProVersion && type != BoxTypeEnum.Container)
                    Prefab("Prefabs/" + type, Box(type));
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
            Anim(box, ("Idle", 0f, null), ("BoxBurstAnimation", 0.5f, null), ("BombExplosionAnimation", 0.5f, null), ("CloneAnim", 0.5f, null));
            var controller = box.AddComponent<BoxController>();
            controller.Type = type;
            Obj("Indicator", box, false).AddComponent<SpriteRenderer>();
            Obj("Crack", box, false).AddComponent<SpriteRenderer>();
            Obj("Broken", box, false).AddComponent<SpriteRenderer>();
            Obj("Lock", box, false).AddComponent<SpriteRenderer>();
            Anim(Obj("ShatterAnimation", box), ("Shatter", 0.5f, null));
            if (type == BoxTypeEnum.Police) Obj("Levitation", box).AddComponent<SpriteRenderer>();
            if (type == BoxTypeEnum.Teleportation) Obj("warp", box).AddComponent<SpriteRenderer>();
            Ui("Canvas", box, false).AddComponent<Canvas>();
            if (type == BoxTypeEnum.Red)
            {
                var purple = Obj("Purple", box);
                purple.AddComponent<SpriteRenderer>().sprite = Art("Purple");
                Ui("Canvas", purple, false).AddComponent<Canvas>();
            }
            Arrow<ArrowLeftController>(box, Assets.Scripts.Arrow.arrow_left);
            Arrow<ArrowRightController>(box, Assets.Scripts.Arrow.arrow_right);
            Arrow<ArrowUpController>(box, Assets.Scripts.Arrow.arrow_up);
            Arrow<ArrowDownController>(box, Assets.Scripts.Arrow.arrow_down);
            return box;
        }

        static void Arrow<T>(GameObject box, Arrow arrow) where T : MonoBehaviour
        {
            var go = Obj(arrow.ToString(), box, false);
            go.AddComponent<SpriteRenderer>().sprite = Art(arrow.ToString());
            go.AddComponent<T>();
        }
    }
}
