/*
 * Makes the sprite bob upward from its starting local y and back, by up to 0.5 units, tinted with
 * ColorHelper's Color5.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class ArrowUpController : MonoBehaviour
    {
        float min = 1f, max = 1f;

        public void Start()
        {
            min = transform.localPosition.y;
            max = transform.localPosition.y + 0.5f;
            SetColors();
        }

        public void Update()
        {
            // PingPong runs 0 to 0.5 and back at 1.2 units per second. Starting at y 2, y goes
            // from 2 up to 2.5 and returns.
            transform.localPosition = new Vector3(transform.localPosition.x, Mathf.PingPong(Time.time * 1.2f, max - min) + min, transform.localPosition.z);
        }

        private void SetColors()
        {
            GetComponent<SpriteRenderer>().color = ColorHelper.Singleton.Color5;
        }
    }
}
