/*
 * Fetches the current user's items from Item/GetUsers and passes the parsed list to subscribers,
 * or shows a server-not-responding box when the request fails.
 */
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class ItemProvider : MonoBehaviour
{   
    public Rest Rest;

    public delegate void GetUserItemsMethod(IEnumerable<UserItem> items);

    private event GetUserItemsMethod _onGetUserItemsCallback;
    public event GetUserItemsMethod onGetUserItemsCallback
    {
        // These accessors simply forward to the private delegate, so any number of handlers may
        // subscribe and each receives the list.
        add { _onGetUserItemsCallback += value; }
        remove { _onGetUserItemsCallback -= value; }
    }

    public void GetUserItems()
    {
        Rest.GET("Item/GetUsers", GetUserItemsCallback);
    }

    public void GetUserItemsCallback(string response, bool success, bool loginRequired)
    {
        if(success)
        {
            List<UserItem> items = JsonMapper.ToObject<List<UserItem>>(response);
            // When nothing is subscribed the parsed list is dropped without any notice.
            if (_onGetUserItemsCallback != null)
            {
                _onGetUserItemsCallback(items);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, (id, result) =>
            {
                Assets.Scripts.MessageBoxController.Close();
            });
        }
    }
}
