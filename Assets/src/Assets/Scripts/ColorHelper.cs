/*
 * Holds a palette of colors set in the inspector and keeps one instance alive across scene loads.
 * On start it paints the main camera's background with MainColor.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class ColorHelper : MonoBehaviour {

        public static ColorHelper Singleton;

        public Color MainColor;

        public Color TextColor;

        public Color Color2;

        public Color Color3;

        public Color Color4;

        public Color Color5; 

        void Awake()
        {
            // The first instance to wake becomes the shared one. Any later copy destroys its whole
            // GameObject.
            if (Singleton == null)
            {
                Singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Set the background color.
            Camera.main.backgroundColor = MainColor;
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
