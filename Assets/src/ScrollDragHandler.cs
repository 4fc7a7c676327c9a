/*
 * Starts a "pull to refresh" when the user lets go of a drag on the scroll view. The parent
 * DynamicScrollViewController is cached in Awake. On drag end, if the first child's content has
 * been pulled below -600, the handler refetches puzzles in the Search scene or stats in the Stats
 * scene. Other scenes do nothing.
 */
using Assets.Scripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ScrollDragHandler : MonoBehaviour, UnityEngine.EventSystems.IEndDragHandler {

    DynamicScrollViewController dsvController;

    void Awake()
    {
        dsvController = GetComponentInParent<DynamicScrollViewController>();
    }

    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition.y < -600)
        {
            if(GameHelper.Singleton.LoadedScene == SceneTypeEnum.Search)
                dsvController.ReFetchPuzzles();
            else if (GameHelper.Singleton.LoadedScene == SceneTypeEnum.Stats)
                dsvController.FetchStats();
        }
    }
}
