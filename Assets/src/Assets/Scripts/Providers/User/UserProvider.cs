/*
 * Wraps the user endpoints: an authenticated GET for the extended user profile and a POST that
 * logs the session with the device type. Responses are parsed from JSON with LitJson and handed to
 * subscribers through events. The profile event accepts only one subscriber, through the same
 * single-handler accessor pattern used by the stats provider. The log callback also stores the
 * returned user id in GameHelper.Singleton.
 */
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Providers.User
{
    public class UserProvider : MonoBehaviour
    {
        #region Public Definitions
        public delegate void LogResultMethod(UserLogResponse userLogResponse, bool loginRequired);
        public delegate void GetUserExtendedResultMethod(UserExtended userExtended, bool loginRequired);
        #endregion

        #region Public Events

        public event LogResultMethod onLogCallback;
        private event GetUserExtendedResultMethod _onGetUserExtendedCallback;
        public event GetUserExtendedResultMethod onGetUserExtendedCallback
        {
            add
            {
                // Only the first handler is kept; further adds are ignored until it is removed.
                if (_onGetUserExtendedCallback == null)
                {
                    _onGetUserExtendedCallback += value;
                }
            }
            remove
            {
                if (_onGetUserExtendedCallback != null)
                {
                    _onGetUserExtendedCallback -= value;
                }
            }
        }
        #endregion

        #region Public Variables
        public Rest Rest;
        #endregion

        #region Getters

        #region HTTP GET

        public void GetUserExtended()
        {
            Debug.Log("Getting user extended");
            Rest.GET("User/GetExtended", GetUserExtendedCallback);
        }

        private void GetUserExtendedCallback(string response, bool success, bool loginRequired)
        {
            if (success)
            {
                UserExtended user = JsonMapper.ToObject<UserExtended>(response);

                if (_onGetUserExtendedCallback != null)
                {
                    // This runs only on success, and Rest always reports loginRequired as false
                    // for a successful call, so subscribers here always get false.
                    _onGetUserExtendedCallback(user, loginRequired);
                }
            }
            else
            {
                MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, (id, result) => { MessageBoxController.Close(); });
            }
        }

        #endregion

        #region HTTP POST
        public void Log()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // The device type is the only form field sent to the server.
            args.Add("DeviceType", GameHelper.Singleton.DeviceType);
            Rest.POST("User/Log", args, LogCallback);
        }

        private void LogCallback(string response, bool success, bool loginRequired)
        {
            // Stays null when the call fails, so subscribers get a null response together with the
            // login flag.
            UserLogResponse userLogResponse = null;
            if (success)
            {
                userLogResponse = JsonMapper.ToObject<UserLogResponse>(response);
                // Stores the server-assigned user id globally before subscribers run, so their
                // handlers can already read it.
                GameHelper.Singleton.UserId = userLogResponse.UserId;
            }

            // Raised on failure as well as on success, which lets a subscriber react to
            // loginRequired when the request was rejected.
            if (onLogCallback != null)
            {
                onLogCallback(userLogResponse, loginRequired);
            }
        }
        #endregion
        #endregion
    }
}
