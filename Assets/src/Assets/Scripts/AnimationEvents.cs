/*
 * Hides the assigned debry object when an animation event calls EndAnimation.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class AnimationEvents:MonoBehaviour
    {
        public GameObject debry;
        public void EndAnimation()
        {
            debry.SetActive(false);
        }
    }
}
