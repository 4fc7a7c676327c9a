/*
 * Shows one of two icon groups when StartIconAnimation is called: the intro icons while the Intro
 * scene is loaded, and the Info panel in any other scene.
 */
using UnityEngine;

namespace Assets.Scripts
{
    public class HologramController : MonoBehaviour
    {

        public GameObject Info;
        public GameObject introIcons;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void StartIconAnimation()
        {
            if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Intro)
                introIcons.SetActive(true);
            else
                Info.SetActive(true);
        }
    }
}
