using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// The header shown over a screen; its Text names the loaded scene.
    /// </summary>
    public class HeaderTitle : MonoBehaviour
    {
        public void SetHeader()
        {
            GetComponentInChildren<Text>().text = GameHelper.Singleton.LoadedScene.ToString();
        }
    }
}
