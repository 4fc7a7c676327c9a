/*
 * On Awake, when GameHelper reports NeedsScreenAdjustment, sets this rect's height to 200 and
 * raises each child of the RectTransform found by 15 units, logging names.
 */
using UnityEngine;

public class MessageBoxScreenAdjuster : MonoBehaviour
{
    private void Awake()
    {
        if (Assets.Scripts.GameHelper.Singleton.NeedsScreenAdjustment)
        {
            var thisRect = GetComponent<RectTransform>();
            thisRect.sizeDelta = new Vector2(thisRect.sizeDelta.x, 200);

            foreach (RectTransform rt in GetComponentInChildren<RectTransform>())
            {
                Debug.Log(rt.name);

                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, rt.anchoredPosition.y + 15);
            }
        }
    }
}
