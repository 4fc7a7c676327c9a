/*
 * Sends HTTP requests to the puzzle API with Unity's WWW class and reports the results through
 * callbacks. GET and POST build a request against a static base URL, optionally add an
 * Authorization header read from PlayerPrefs, and start a coroutine. The coroutine waits for the
 * request to finish and then calls onComplete with the response text, a success flag and a flag
 * saying whether the error looks like an authentication failure. CheckConnection runs a separate
 * request whose callback only reports whether an error occurred.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rest : MonoBehaviour
{
    #region Public Methods
    public WWW GET(string endPoint, Action<string, bool, bool> onComplete, bool withAuthorization = true)
    {
        WWW www;

        if (withAuthorization)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string authorization = PlayerPrefs.GetString("Authorization");
            // The header value is the stored token prefixed with the word "Authorization" and a
            // space.
            headers.Add("Authorization", string.Format("Authorization {0}", authorization));
            www = new WWW(url + endPoint, null, headers);
        }
        else
        {
            www = new WWW(url + endPoint);
        }

        // The request runs as a coroutine on this component, so disabling or destroying the object
        // stops the callback from being delivered.
        StartCoroutine(WaitForRequest(www, onComplete));
        return www;
    }

    public WWW CheckConnection(Action<bool> onComplete)
    {
        WWW www = new WWW(Environment.GetEnvironmentVariable("CONNECTION_CHECK_URL") ?? "https://www.google.com");
        StartCoroutine(WaitForCheckConnectionRequest(www, onComplete));
        return www;
    }

    private IEnumerator WaitForCheckConnectionRequest(WWW www, Action<bool> onComplete)
    {
        // Any error counts as no connection, whatever kind of error it is.
        yield return www;

        // check for errors
        if (www.error == null)
        {
            Debug.Log("Connection is successful");
            onComplete(true);
        }
        else
        {
            Debug.Log("Connection failed");
            onComplete(false);
        }
    }

    public WWW POST(string endPoint, Dictionary<string, string> post, Action<string, bool, bool> onComplete, bool withAuthorization = true)
    {
        WWWForm form = new WWWForm();
        WWW www;
        byte[] data = null;

        if (post != null)
        {
            foreach (KeyValuePair<string, string> post_arg in post)
            {
                form.AddField(post_arg.Key, post_arg.Value);
            }
            // Body bytes are produced only when a dictionary is passed. Otherwise data stays null.
            data = form.data;
        }

        if (withAuthorization)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            string authorization = PlayerPrefs.GetString("Authorization");
            headers.Add("Authorization", string.Format("Authorization {0}", authorization));
            www = new WWW(url + endPoint, data, headers);
        }
        else if(data != null)
        {
            www = new WWW(url + endPoint, data);
        }
        else
        {
            www = new WWW(url + endPoint);
        }

        StartCoroutine(WaitForRequest(www, onComplete));
        return www;
    }
    #endregion

    #region Private Methods

    private IEnumerator WaitForRequest(WWW www, Action<string, bool, bool> onComplete)
    {
        yield return www;
        
        // check for errors
        if (www.error == null)
        {
            Debug.Log("API call is successful");
            Debug.Log(www.error);
            onComplete(www.text, true, false);
        }
        else
        {
            // The response text is still passed on failure, next to the flag derived from the
            // error string.
            onComplete(www.text, false, LoginRequired(www.error));
            Debug.Log(www.error);
        }    
    }

    private bool LoginRequired(string error)
    {
        // The check is case-insensitive for the words but not for the codes. For example, "401
        // Unauthorized" returns true and "500 Internal Server Error" returns false.
        if (error.Contains("403") || error.Contains("401") || error.ToLower().Contains("unauthorized") || error.ToLower().Contains("forbidden"))
        {
            return true;
        }

        return false;
    }

    #endregion

    #region Static Properties

    /// <summary>
    /// Endpoints are appended directly, so the base URL must end with a slash.
    /// </summary>
    private static string url = Environment.GetEnvironmentVariable("PUZZLE_API_URL") ?? "https://puzzle-api.example/api/";

    #endregion
}
