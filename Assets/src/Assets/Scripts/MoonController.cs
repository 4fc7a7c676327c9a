/*
 * Each time the object is enabled, starts the Animator's MoonRotation state on layer 0 at
 * normalized time 0.6/3.6, one sixth of the way in.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class MoonController : MonoBehaviour
    {
        private Animator _animator;

        void OnEnable()
        {
            _animator = GetComponent<Animator>();
            _animator.Play("MoonRotation", 0, 0.6f / 3.6f);
        }

        void Update()
        {

        }
    }
}
