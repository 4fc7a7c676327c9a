/*
 * Wraps three authenticated GET calls for player statistics: the top-users list, the current
 * user's stat detail and the current user's stat summary. Each public method starts a request
 * through the Rest component, and a private callback later turns the JSON reply into entities with
 * LitJson and raises the matching event. On failure each callback shows a "server is not
 * responding" message box and raises no event. FetchTopUsers and GetUserStat show the spinner, and
 * their callbacks hide it again on both success and failure. GetUserStatDetail never touches the
 * spinner.
 */
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Providers.Account
{
    public class UserStatsProvider : MonoBehaviour
    {
        #region Public Definitions
        public delegate void FetchTopUsersResultMethod(IEnumerable<UserStatBase> userStats);
        public delegate void GetUserStatDetailResultMethod(UserStatDetail userStatDetail);
        public delegate void GetUserStatResultMethod(UserStatDetailBase userStat);
        #endregion

        #region Public Events

        /// <summary>
        /// Backing delegate for onFetchTopUsersCallback. Its custom accessors let it hold at most
        /// one handler at a time.
        /// </summary>
        private event FetchTopUsersResultMethod _onFetchTopUsersCallback;
        public event FetchTopUsersResultMethod onFetchTopUsersCallback
        {
            add
            {
                // A new handler is stored only while none is attached, so later subscriptions are
                // silently dropped until the current one is removed.
                if (_onFetchTopUsersCallback == null)
                {
                    _onFetchTopUsersCallback += value;
                }
            }
            remove
            {
                // Removing a delegate other than the stored one leaves the stored handler in
                // place, because -= only drops a matching delegate.
                if (_onFetchTopUsersCallback != null)
                {
                    _onFetchTopUsersCallback -= value;
                }
            }
        }

        public event GetUserStatDetailResultMethod onGetUserStatDetailCallback;
        public event GetUserStatResultMethod onGetUserStatCallback;
        #endregion

        #region Public Variables
        /// <summary>
        /// Must be assigned before any request method is called, since every call goes through it.
        /// </summary>
        public Rest Rest;
        #endregion

        #region Getters

        #region HTTP GET
        public void FetchTopUsers()
        {
            Debug.Log("Fetching top users");
            SpinnerController.Show();
            Rest.GET("UserStat/GetTopUsers", FetchTopUsersCallback);
        }

        private void FetchTopUsersCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                // The reply is expected to be a JSON array, which maps to a list of UserStatBase.
                List<UserStatBase> userStat = JsonMapper.ToObject<List<UserStatBase>>(response);

                if (_onFetchTopUsersCallback != null)
                {
                    _onFetchTopUsersCallback(userStat);
                }
            }
            else
            {
                MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, (id, result) => { MessageBoxController.Close(); });
            }

            // Placed after both branches so the spinner shown in FetchTopUsers is hidden whether
            // the call succeeded or failed.
            SpinnerController.Hide();
        }

        public void GetUserStatDetail()
        {
            Debug.Log("Getting user stat detail");
            Rest.GET("UserStatDetail/Get", GetUserStatDetailCallback);
        }

        private void GetUserStatDetailCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                UserStatDetail userStatDetail = JsonMapper.ToObject<UserStatDetail>(response);

                if (onGetUserStatDetailCallback != null)
                {
                    onGetUserStatDetailCallback(userStatDetail);
                }
            }
            else
            {
                MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, (id, result) => { MessageBoxController.Close(); });
            }
        }

        public void GetUserStat()
        {
            Debug.Log("Getting user stat");
            SpinnerController.Show();
            Rest.GET("UserStat/Get", GetUserStatCallback);
        }

        private void GetUserStatCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                UserStatDetailBase userStat = JsonMapper.ToObject<UserStatDetailBase>(response);

                if (onGetUserStatCallback != null)
                {
                    onGetUserStatCallback(userStat);
                }
            }
            else
            {
                MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, (id, result) => { MessageBoxController.Close(); });
            }

            SpinnerController.Hide();
        }
        #endregion
        #endregion
    }
}
