/*
 * Fetches the server's version information for the running app version without an Authorization
 * header. The JSON reply is parsed with LitJson and passed to every subscriber of
 * onVersionInfoFetch, which, unlike the single-handler events in the other providers, is an
 * ordinary multicast event. If the request fails, a "server is not responding" message box is
 * shown instead.
 */
using Entities;
using LitJson;
using System;
using UnityEngine;

public class VersionInfoProvider : MonoBehaviour
{
    #region Public Definitions
    public delegate void VersionInfoFetch(VersionInfo versionInfo);
    #endregion

    #region Public Events
    public event VersionInfoFetch onVersionInfoFetch;
    #endregion

    #region Public Variables
    public Rest Rest;
    #endregion

    public void GetVersion()
    {
        // The version is placed in the path, so a Version of "1.2" requests "VersionInfo/1.2". The
        // last argument, false, skips the Authorization header.
        Rest.GET(string.Format("VersionInfo/{0}", Assets.Scripts.GameHelper.Singleton.Version), VersionInfoFetchCallback, false);
    }

    private void VersionInfoFetchCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            VersionInfo versionInfo = JsonMapper.ToObject<VersionInfo>(response);

            if (onVersionInfoFetch != null)
            {
                onVersionInfoFetch(versionInfo);
            }
        }
        else
        {
            Assets.Scripts.MessageBoxController.Show(Assets.Scripts.MessageBoxIds.ServerIsNotResponding, Assets.Scripts.MsgBoxButtons.OK, (id, result) => { Assets.Scripts.MessageBoxController.Close(); });
        }
    }
}
