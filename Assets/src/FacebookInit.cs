/*
 * Runs Facebook login for the login screen. Awake initializes the Facebook SDK once, or marks an
 * app activation if it is already up. LoginWithFB asks for the public_profile and email
 * permissions. On success the email is read from the Graph API and posted with the user id and
 * device type to the game's Account/LoginWithFB endpoint. The reply either stores the auth token
 * and opens the intro scene through loginScript, or shows a message box. loginScript's UI controls
 * are turned off while the request runs and back on when a failure box is dismissed.
 */
using UnityEngine;
using Entities;
using System.Collections.Generic;
using LitJson;
using Facebook.Unity;
using Assets.Scripts;

public class FacebookInit : MonoBehaviour
{

    #region Variables

    public Rest Rest;
    public UnityEngine.UI.InputField UserName;
    public UnityEngine.UI.InputField Password;

    public UnityEngine.UI.Button LoginBtn;

    public UnityEngine.UI.Button FacebookBtn;
	
	public Login loginScript;

    #endregion
    void Awake()
    {
        // FB.Init may only run once per session, hence the IsInitialized check.
        if (!FB.IsInitialized) {
            // Initialize the Facebook SDK
            FB.Init(OnInitComplete, OnHideUnity);
        } else {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private void OnInitComplete()
    {

        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();

        }
        else
        {
            Debug.Log("Failed to initialize facebook");
        }
        Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);


    }

    private void OnHideUnity(bool isGameShown)
    {
        Debug.Log("OnHide is called");
    }

    #region Callbacks

    /// <summary>
    /// Login using Facebook Account
    /// </summary>
    public void LoginWithFB()
    {
        // Login is not started while a message box is open.
        if(GameHelper.Singleton.MsgBox)
        {
            return;
        }

        // ADD READ PERMISSIONS
        FB.LogInWithReadPermissions(new List<string> {
        "public_profile",
        "email"
        }, LoginCallBack);
    }

    /// <summary>
    /// Checked in order: null result, error, user cancel, then a non-empty raw result counts as
    /// success.
    /// </summary>
    private void LoginCallBack(IResult result)
    {
        if (result == null)
        {
            Debug.Log("FB:Null Response");

            return;
        }

        if (!string.IsNullOrEmpty(result.Error))
        {
            Debug.Log("FB:Error");
            MessageBoxController.Show(MessageBoxIds.FacebookLoginFailed, MsgBoxButtons.OK, (id, btn) =>
            {
                MessageBoxController.Close();
            }, true);
        }
        else if (result.Cancelled)
        {
            Debug.Log("FB:Cancelled");
            MessageBoxController.Show(MessageBoxIds.FacebookLoginCanceled, MsgBoxButtons.OK, (id, btn) =>
            {
                MessageBoxController.Close();
            }, true);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Debug.Log("FB:Success");
			
			// Controls stay off until the server reply arrives; MessageBoxOKResponse turns them
			// back on.
			loginScript.ToggleUIControls(false);

            FB.API("/me?fields=email", HttpMethod.GET, graphResult =>
            {
                if (!string.IsNullOrEmpty(graphResult.Error))
                {
                    Debug.Log("Couldn't fetch the email");
                }
                else
                {
                    var aToken = AccessToken.CurrentAccessToken;
                    var body = new Dictionary<string, string>();
                    body.Add("Id", aToken.UserId);
                    // The "as" cast gives null if the email field is not a string.
                    body.Add("Email", graphResult.ResultDictionary["email"] as string);
                    body.Add("DeviceType", GameHelper.Singleton.DeviceType);

                    // ApiLoginCallBack gets the raw response and whether the request succeeded.
                    Rest.POST("Account/LoginWithFB", body, ApiLoginCallBack, true);

                }
            });

        }

        else
        {
            Debug.Log("FB:Empty Response");
        }
    }

    #endregion

    #region WebServiceCallBack
    /// <summary>
    /// CallBack from Login API For Facebook
    /// </summary>
    void ApiLoginCallBack(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            // success means only that the request went through; the parsed Success flag tells
            // whether the login was accepted.
            var authentication = JsonMapper.ToObject<AuthenticationResponse>(response);

            if (!authentication.Success)
            {
                MessageBoxController.Show(MessageBoxIds.ApiLoginResponse, authentication.Message, MsgBoxButtons.OK, MessageBoxOKResponse, true);
            }
            else
            {
                // The token is kept in PlayerPrefs under "Authorization" so it stays across
                // sessions.
                PlayerPrefs.SetString("Authorization", authentication.Token.ToString());
                GameHelper.Singleton.IsRegistered = true;
                GameHelper.Singleton.UserId = authentication.UserId;                
                Debug.Log("Authorization code received");
				
				loginScript.LoadIntroScene(authentication.Retention);
            }
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse, true);
        }
    }
    #endregion


    private void MessageBoxOKResponse(MessageBoxIds id, DialogResult btn)
    {
        loginScript.ToggleUIControls(true);
        MessageBoxController.Close();
    }
}
