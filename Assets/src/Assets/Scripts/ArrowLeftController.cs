/*
 * Makes the sprite bob left from its starting local x and back, by up to 0.5 units, tinted with
 * ColorHelper's Color5.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class ArrowLeftController : MonoBehaviour
    {
        float min = 1f, max = 1f;

        public void Start()
        {
            min = transform.localPosition.x - 0.5f;
            max =  transform.localPosition.x;
            SetColors();
        }

        public void Update()
        {
            // PingPong runs 0 to 0.5 and back at 1.2 units per second. Starting at x 3, x goes
            // from 3 down to 2.5 and returns.
            transform.localPosition = new Vector3(max - Mathf.PingPong(Time.time * 1.2f, max - min), transform.localPosition.y, transform.localPosition.z);
        }

        private void SetColors()
        {
            GetComponent<SpriteRenderer>().color = ColorHelper.Singleton.Color5;
        }
    }
}
