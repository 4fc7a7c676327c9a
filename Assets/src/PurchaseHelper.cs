/*
 * Connects the game to Unity IAP. Start initializes the store once, since the controller and
 * extension provider are static and shared by all instances, and subscribes to the purchase
 * provider's callback. Buy methods look up a product and start the store purchase. ProcessPurchase
 * hands a known non-consumable to purchaseProvider.PurchaseItem, and onPurchaseDatabaseSave shows
 * the server message, runs the one-shot OnPurchaseComplete callback on success and clears
 * GameHelper's PurchaseInProgress flag. Restoring purchases is done only on Apple platforms.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Providers;
using Entities;
using UnityEngine;
using UnityEngine.Purchasing;

public class PurchaseHelper : MonoBehaviour, IStoreListener
{
    #region Variables
        /// <summary>
        /// Static so a store initialized by one instance is reused after scene reloads; both fields
        /// must be set before IsInitialized reports true.
        /// </summary>
        private static IStoreController m_StoreController; 
        private static IExtensionProvider m_StoreExtensionProvider; 
        public static string kProductIDConsumable = "consumable";
        public static string kProductIDNonConsumable = "nonconsumable";
        public static string kProductIDSubscription = "subscription";
        /// <summary>
        /// Keys and values are equal: values are registered as store product IDs, keys are matched
        /// in ProcessPurchase.
        /// </summary>
        public static Dictionary<string, string> nonConsumables = new Dictionary<string, string> {
            { "proversion", "proversion" },
            { "container", "container" },
            { "incubator", "incubator" },
            { "asteroid", "asteroid" },
            { "drone", "drone" },
            { "police", "police" },
            { "magnet", "magnet" },
            { "bomb", "bomb" },
            { "clone", "clone" },
            { "teleportation", "teleportation" }
        };
        private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";
        private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original"; 
        
    #endregion
    
    #region Delegates
        public delegate void RestoreComplete();
        public event RestoreComplete OnRestoreComplete;

        public PurchaseProvider purchaseProvider;

        /// <summary>
        /// Set by BuyNonConsumable and run at most once, then cleared.
        /// </summary>
        public Action OnPurchaseComplete;
    
    #endregion

    void Start()
    {
        if (m_StoreController == null)
            InitializePurchasing();

        // onPurchaseDatabaseSave handles the provider's callback with the saved purchase's
        // Response.
        purchaseProvider.onPurchaseItemCallback += onPurchaseDatabaseSave;
    }

    public void InitializePurchasing()
    {
        if (IsInitialized())
            return;

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Only the nonConsumables entries are registered as products, all of them as
        // NonConsumable.
        foreach (var product in nonConsumables)
        {
            builder.AddProduct(product.Value, ProductType.NonConsumable);
        }


        // Completion arrives later through OnInitialized or OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
       
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    //Consumable are items which can be purchased multiple times
    public void BuyConsumable()
    {
        BuyProductID(kProductIDConsumable);
    }

    //Non-consumable are items that can be only once purchased (here only if a user doesn't own it, then it can be bought)
    public void BuyNonConsumable(string productId, Action OnPurchaseComplete)
    {
        // A later call replaces a callback that has not run yet.
        this.OnPurchaseComplete = OnPurchaseComplete;

        // Lower-cased to match the registered IDs, e.g. "Bomb" becomes "bomb".
        BuyProductID(productId.ToLower());
    }

    //Subscriptions are items that can be basically bought once a month or once a year
    public void BuySubscription()
    {
        BuyProductID(kProductIDSubscription);
    }



    void BuyProductID(string productId)
    {

        if (IsInitialized())
        {
            // WithID gives null for an unregistered ID, and the purchase is then only logged as
            // failed.
            Product product = m_StoreController.products.WithID(productId);

            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                m_StoreController.InitiatePurchase(product);
            } else {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        } else {
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }


    // Restore purchases previously made by this customer. Some platforms automatically restore purchases like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        if (!IsInitialized()) {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        } 

        // Other platforms get only a log line.
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer) {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions> ();

            apple.RestoreTransactions((result) => {
                // OnRestoreComplete fires only when the restore call reports true and a handler is
                // attached; restored items arrive through ProcessPurchase.
                if (result && OnRestoreComplete != null)
                    OnRestoreComplete();

                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        } else {
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }



    //  
    // --- IStoreListener
    //  

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        // Storing both values makes IsInitialized true for every instance.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
    }


    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // IDs are compared ordinally, so case must match exactly.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDConsumable, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        } else if (nonConsumables.ContainsKey(args.purchasedProduct.definition.id)) {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            // Only non-consumables are passed on for saving; consumable and subscription IDs are
            // only logged.
            purchaseProvider.PurchaseItem(args.purchasedProduct.definition.id);
        } else if (String.Equals(args.purchasedProduct.definition.id, kProductIDSubscription, StringComparison.Ordinal)) {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
        } else {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Complete tells the store the transaction is finished, so it is not delivered again,
        // whatever the branch above.
        return PurchaseProcessingResult.Complete;
    }

    public void onPurchaseDatabaseSave(Response response)
    {

        // The server's message is shown whether the save succeeded or not.
        MessageBoxController.Show(MessageBoxIds.PurcahseResponse, response.Message, MsgBoxButtons.OK, (id, result) =>
        {

            MessageBoxController.Close();
               
        }, true);

        if (response.Success)
        {
            if (OnPurchaseComplete != null)
            {
                OnPurchaseComplete();
                // Cleared after running so a later purchase cannot trigger it again.
                OnPurchaseComplete = null;
            }
        } else {
            // On failure the callback is dropped without running.
            OnPurchaseComplete = null;
        }

        GameHelper.Singleton.PurchaseInProgress = false;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A failed store purchase hides the spinner and clears the in-progress flag;
        // OnPurchaseComplete is left unchanged.
        SpinnerController.Hide();
        GameHelper.Singleton.PurchaseInProgress = false;
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }
}
