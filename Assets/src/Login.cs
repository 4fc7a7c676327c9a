/*
 * Runs the sign-in panel. It offers an email and password login, and a guest path that either
 * replays a stored guest token or asks the server to register a new guest. Each action disables
 * the controls and shows a spinner before calling Rest. The matching callback hides the spinner,
 * parses an AuthenticationResponse with LitJson and, on success, fills the shared
 * GameHelper.Singleton user fields before handing over to the intro panel. Tokens persist in
 * PlayerPrefs under "Authorization" and "GuestToken", and SkipRegistration reads these to choose
 * its path. Error boxes close through MessageBoxOKResponse, which re-enables the controls.
 */
using Assets.Scripts;
using Assets.Scripts.Extensions;
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Login : MonoBehaviour
{
    /// <summary>
    /// Every request goes through this object, and each callback receives the raw response text
    /// plus success and loginRequired flags.
    /// </summary>
    public Rest Rest;
    public InputField UserName;
    public InputField Password;
    public InputField EmailForget;
    public Button LoginBtn;
    public Button FacebookBtn;
    public Button GuestBtn;
    public Button RegisterBtn;
    public Button ResetBtn;
    /// <summary>
    /// This panel deactivates itself whenever it shows either of these panels, so OnEnable runs
    /// again each time the player comes back.
    /// </summary>
    public GameObject RegisterView;
    public GameObject IntroScene;

    /// <summary>
    /// Every time the panel reappears, the text fields are cleared and the controls are re-enabled,
    /// so a reused panel does not keep old input or stay locked from an earlier request.
    /// </summary>
    private void OnEnable()
    {
        UserName.text = string.Empty;
        Password.text = string.Empty;
        EmailForget.text = string.Empty;
        ToggleUIControls(true);
    }

    public void LogIn()
    {
        // Presses are ignored while a message box is open, so no second request or box can stack
        // on top of it.
        if (GameHelper.Singleton.MsgBox) return;

        Debug.Log("Login button is pressed");

        // The controls are locked before validation. Every failure box below closes through
        // MessageBoxOKResponse, which unlocks them again.
        ToggleUIControls(false);

        if (string.IsNullOrEmpty(UserName.text))
        {
            MessageBoxController.Show(MessageBoxIds.EmailCannotBeEmpty, MsgBoxButtons.OK, MessageBoxOKResponse);
            return;
        }

        if (string.IsNullOrEmpty(Password.text))
        {
            MessageBoxController.Show(MessageBoxIds.PasswordCannotBeEmpty, MsgBoxButtons.OK, MessageBoxOKResponse);
            return;
        }

        // The length must be between 6 and 12 characters, inclusive. "abcde" (5) is rejected,
        // "abcdef" (6) passes, and a 13-character password is rejected.
        if (Password.text.Length < 6 || Password.text.Length > 12)
        {
            MessageBoxController.Show(MessageBoxIds.PasswordCharacterRequirements, MsgBoxButtons.OK, MessageBoxOKResponse);
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("Email", UserName.text);
        data.Add("Password", Password.text);
        data.Add("DeviceType", GameHelper.Singleton.DeviceType);       

        // Every callback in this class hides the spinner as its first step, whatever the outcome.
        SpinnerController.Show();
        Rest.POST("Account/Login", data, LoginCallback, false);
    }

    private void LoginCallback(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();

        if (success)
        {
            // success only means the service answered; authResponse.Success carries the login result
            // itself.
            AuthenticationResponse authResponse = JsonMapper.ToObject<AuthenticationResponse>(response);

            if (!authResponse.Success)
            {
                // The login failed on the server side, so the server's own message text is shown.
                MessageBoxController.Show(MessageBoxIds.LoginCallback, authResponse.Message, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {
                // The token is stored under "Authorization" for later authenticated requests.
                // IsRegistered is true only on this path; the guest paths set it to false.
                PlayerPrefs.SetString("Authorization", authResponse.Token.ToString());
                Debug.Log("Authorization code received");
                GameHelper.Singleton.IsRegistered = true;
                GameHelper.Singleton.UserId = authResponse.UserId;
                GameHelper.Singleton.UserName = authResponse.UserName;
                LoadIntroScene(authResponse.Retention);
            }
        }
        else
        {
            // The request itself failed. The controls stay locked until the player presses OK.
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    /// <summary>
    /// This handles the replay of a stored guest token. A rejected token is deleted, so the next
    /// skip registers a fresh guest instead of reusing it.
    /// </summary>
    private void OnGuestLoginCallback(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();

        if (success)
        {
            AuthenticationResponse authResponse = JsonMapper.ToObject<AuthenticationResponse>(response);

            if (!authResponse.Success)
            {
                PlayerPrefs.DeleteKey("GuestToken");
                Debug.Log("An error occurred while logging in as guest");
                MessageBoxController.Show(MessageBoxIds.AnErrorOccurredPleaseTryAgain, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {              
                // No token is written here, because SkipRegistration already copied GuestToken
                // into "Authorization" before sending this request.
                GameHelper.Singleton.IsRegistered = false;
                GameHelper.Singleton.UserId = authResponse.UserId;
                GameHelper.Singleton.UserName = authResponse.UserName;
  
                // The intro panel is loaded first, so the guest notice, which is given the user
                // name as an extra string, appears over the intro. Its handler only closes the
                // box, because LoadIntroScene has already re-enabled the controls.
                LoadIntroScene(authResponse.Retention);

                MessageBoxController.Show(MessageBoxIds.RegisteredAsGuest, MsgBoxButtons.OK,
                    (MessageBoxIds id, DialogResult btn) =>
                    {
                        MessageBoxController.Close();
                    }, true, new string[] { authResponse.UserName }
                );
            }
        }
        else if (!success && loginRequired)
        {
            PlayerPrefs.DeleteKey("GuestToken");
            SkipRegistration();
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    /// <summary>
    /// This handles a new guest registration. On success, the returned token is saved both as the
    /// active "Authorization" and as "GuestToken", so a later skip replays it through a GET instead
    /// of registering again.
    /// </summary>
    private void SkipCallback(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();

        if (success)
        {
            AuthenticationResponse authResponse = JsonMapper.ToObject<AuthenticationResponse>(response);

            if (!authResponse.Success)
            {
                MessageBoxController.Show(MessageBoxIds.SkipFailed, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {
                PlayerPrefs.SetString("Authorization", authResponse.Token.ToString());
                Debug.Log("Authorization code received");
                GameHelper.Singleton.IsRegistered = false;
                GameHelper.Singleton.UserId = authResponse.UserId;
                GameHelper.Singleton.UserName = authResponse.UserName;
                PlayerPrefs.SetString("GuestToken", authResponse.Token.ToString());

                LoadIntroScene(authResponse.Retention);

                MessageBoxController.Show(MessageBoxIds.RegisteredAsGuest, MsgBoxButtons.OK,
                    (MessageBoxIds id, DialogResult btn) =>
                    {
                        MessageBoxController.Close();
                    }, true, new string[] { authResponse.UserName }
                );
            }
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    /// <summary>
    /// This is the shared close handler for error boxes. It unlocks the controls that each action
    /// locked.
    /// </summary>
    void MessageBoxOKResponse(MessageBoxIds id,  DialogResult btn)
    {
        ToggleUIControls(true);
        MessageBoxController.Close();
    }

    /// <summary>
    /// All eight controls are switched together. The actions pass false while a request or box is
    /// pending, and the OK handlers and LoadIntroScene pass true.
    /// </summary>
    public void ToggleUIControls(bool enable)
    {
        LoginBtn.interactable = enable;
        FacebookBtn.interactable = enable;
        UserName.interactable = enable;
        Password.interactable = enable;
        RegisterBtn.interactable = enable;
        GuestBtn.interactable = enable;
        EmailForget.interactable = enable;
        ResetBtn.interactable = enable;
    }

    public void LoadRegisterView()
    {
        if (GameHelper.Singleton.MsgBox) return;

        // The register view is recorded as the loaded scene before the panels are swapped.
        GameHelper.Singleton.LoadedScene = SceneTypeEnum.Register;

        gameObject.SetActive(false);
        RegisterView.SetActive(true);
    }

    /// <summary>
    /// This is the guest entry point. A stored guest token is replayed if one exists; otherwise the
    /// server is asked to create a guest for this device type.
    /// </summary>
    public void SkipRegistration()
    {
        if (GameHelper.Singleton.MsgBox) return;

        Debug.Log("Skip button is pressed");
        ToggleUIControls(false);

        // The dictionary is filled only in the auto-register branch. The GET sends no body.
        Dictionary<string, string> data = new Dictionary<string, string>();

        SpinnerController.Show();

        //check if already register as guest
        if (PlayerPrefs.HasKey("GuestToken"))
        {
            // The active "Authorization" is overwritten with the guest token, so the GET below is
            // sent as that guest.
            PlayerPrefs.SetString("Authorization", PlayerPrefs.GetString("GuestToken"));
          
            Rest.GET("Account/Login", OnGuestLoginCallback, true);
        }
        else
        {
            data.Add("DeviceType", GameHelper.Singleton.DeviceType);
            Rest.POST("Account/AutoRegister", data, SkipCallback, false);
        }
    }

    /// <summary>
    /// This is the common exit after any successful login. It marks the session as logged in, then
    /// swaps to the intro panel and passes the server's retention data to
    /// IntroController.ShowRetention.
    /// </summary>
    public void LoadIntroScene(UserRetention userRetention)
    {
        GameHelper.Singleton.IsLoggedIn = true;
        // The controls are re-enabled before the panel is hidden, so the panel is usable when it
        // is shown again.
        ToggleUIControls(true);
        gameObject.SetActive(false);
        IntroScene.SetActive(true);
        IntroScene.GetComponent<IntroController>().ShowRetention(userRetention);
        
    }
}
