/*
 * Refreshes the user's items once a purchase restore has finished. It subscribes to
 * PurchaseHelper's restore event in Start and unsubscribes in OnDestroy. When the event fires, it
 * asks the DynamicScrollViewController in its parents to fetch the items again.
 */
using Assets.Scripts;
using Entities;
using Facebook.Unity;
using LitJson;
using PandoraSS;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class RestoreHelper : MonoBehaviour
{
    public PurchaseHelper purchaseHelper;

	void Start ()
    {
        purchaseHelper.OnRestoreComplete += PurchaseHelper_OnRestoreComplete;
    }

    private void PurchaseHelper_OnRestoreComplete()
    {
        Debug.Log("Restore is Complete: Time to fetch users items");
        GetComponentInParent<DynamicScrollViewController>().GetUserItems();
    }

    private void OnDestroy()
    {
        // Detaching here stops the helper from calling back into this destroyed component after
        // later restores.
        purchaseHelper.OnRestoreComplete -= PurchaseHelper_OnRestoreComplete;
    }
}
