/*
 * Reports a store purchase to the server and hands the parsed reply to subscribers of
 * onPurchaseItemCallback. PurchaseItem builds the form from the item, the store and the current
 * UTC time, and adds a hash of those values. PurchaseItemCallback either raises the event or shows
 * a server-not-responding notice.
 */
using Assets.Scripts;
using Entities;
using LitJson;
using PandoraSS;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Providers
{
    public class PurchaseProvider : UnityEngine.MonoBehaviour
    {
        public delegate void PurchaseItemResultMethod(Response response);
        private const string HashPlaceHolder = "$#$^Item={0}^Store={1}^PurchaseDate={2}^$#$";

        public Rest Rest;

        public event PurchaseItemResultMethod onPurchaseItemCallback;

        public void PurchaseItem(string itemId)
        {
            // The store type is fixed to Android for every purchase.
            Store store = Store.Android;
            DateTime now = DateTime.UtcNow;

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("StoreItemId", itemId);
            data.Add("StoreType", store.ToString());
            data.Add("PurchaseDate", now.ToString());

            // The hashed text uses a custom month-day-year-hour-minute format, in which hh is a
            // 12-hour field. The PurchaseDate field carries the default DateTime string instead.
            // Both come from the same UTC instant.
            string hashtext = String.Format(HashPlaceHolder, itemId, store, now.ToString("MMddyyyyhhmm"));
            data.Add("Hash", PandoraSS.PandoraSS.GetInstance().Hash(hashtext));

            Rest.POST("Purchase/Add", data, PurchaseItemCallback);
        }

        private void PurchaseItemCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                Response purchaseResponse = JsonMapper.ToObject<Response>(response);
                // The event is raised with no subscriber check, so a listener must be attached
                // before a purchase reply arrives.
                onPurchaseItemCallback(purchaseResponse);
            }
            else
            {
                Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, (id, result) =>
                {
                    Assets.Scripts.MessageBoxController.Close();
                });
            }
        }
    }
}
