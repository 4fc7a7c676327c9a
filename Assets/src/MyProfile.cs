/*
 * Shows and edits the current account on a profile panel. On every enable it resets the camera,
 * caches the input components, clears and hides the fields, then requests the user.
 * InitialCallback picks Guest mode when the returned email is empty and User mode otherwise, and
 * both SetupUI and ToggleUIControls branch on that mode. A full user can only rename the account
 * through Submit, while a guest fills in email and passwords to Register. Logout asks for
 * confirmation, clears the stored token on success and returns to the intro panel. The previous
 * scene recorded in GameHelper decides where Continue leads.
 */
using Assets.Scripts;
using Assets.Scripts.Extensions;
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MyProfile : MonoBehaviour
{
    /// <summary>
    /// The mode stays Undefined until the first user response arrives. Undefined is treated the
    /// same as User by both branching methods.
    /// </summary>
    public enum ProfileMode
    {
        Undefined,
        Guest,
        User
    }

    public Rest Rest;
    public GameObject UserName;
    public GameObject Email;
    public GameObject SubmitBtn;
    public GameObject LogOutBtn;
    /// <summary>
    /// This flag is true only when the server returned an email. While it is set, ToggleUIControls
    /// keeps the email field read-only even when enabling everything else.
    /// </summary>
    private bool emailIsSet;
    private GameObject submitBtnLabel;
    public GameObject IntroScene;
    public GameObject Password;
    public GameObject ConfirmPassword;
    public GameObject RegisterBtn;
    public GameObject ContinueBtn;
    /// <summary>
    /// InitializeUI does not reset this field, so it keeps its last value across enables until
    /// InitialCallback sets it again.
    /// </summary>
    private ProfileMode mode = ProfileMode.Undefined;
    /// <summary>
    /// DeactivateAll hides every element of this array while the user request is pending.
    /// </summary>
    public GameObject[] objects;
    public MainButtonsController mainButtonsController;

    //local variables
    private InputField _userName;
    private InputField _email;
    private Button _submitBtn;
    private Button _logOutBtn;

    //local variables for guest
    private InputField _password;
    private InputField _confirmPassword;
    private Button _registerBtn;
    private Button _continueBtn;

    /// <summary>
    /// The order matters here. SetVariables must run first because InitializeUI and later steps use
    /// the cached components. The fields stay hidden until InitialCallback calls SetupUI for the
    /// detected mode.
    /// </summary>
    void OnEnable()
    {
        // The camera is reset to a fixed orthographic size and an identity rotation before the
        // panel is shown.
        Camera.main.orthographicSize = 5.0f;
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        SpinnerController.Show();

        mainButtonsController.HideButtonPanel();

        SetVariables();

        InitializeUI();

        DeactivateAll();

        Rest.GET("User", InitialCallback, true);
    }

    void Start()
    {

    }
    /// <summary>
    /// This looks up the InputField or Button on each assigned GameObject, and it repeats the
    /// lookup on every enable.
    /// </summary>
    void SetVariables()
    {
        _userName = UserName.GetComponent<InputField>();
        _email = Email.GetComponent<InputField>();
        _submitBtn = SubmitBtn.GetComponent<Button>();
        _logOutBtn = LogOutBtn.GetComponent<Button>();

        _password = Password.GetComponent<InputField>();
        _confirmPassword = ConfirmPassword.GetComponent<InputField>();
        _registerBtn = RegisterBtn.GetComponent<Button>();
        _continueBtn = ContinueBtn.GetComponent<Button>();
    }

    /// <summary>
    /// This shows the fields common to both modes and then adds the mode-specific ones. Guests get
    /// the password fields and the register button; users get the submit button and a read-only
    /// email field.
    /// </summary>
    void SetupUI()
    {
        UserName.SetActive(true);
        Email.SetActive(true);        
        ContinueBtn.SetActive(true);
        LogOutBtn.SetActive(true);
    

        if (mode == ProfileMode.Guest)
        {
            Password.SetActive(true);
            ConfirmPassword.SetActive(true);
            RegisterBtn.SetActive(true);
        }
        else
        {
            _email.interactable = false;
            SubmitBtn.SetActive(true);
        }
    }

    void DeactivateAll()
    {
        foreach (GameObject g in objects)
        {
            g.SetActive(false);
        }      
    }

    /// <summary>
    /// This clears all text input on every enable, so one account's data is never shown while
    /// another's request is pending.
    /// </summary>
    void InitializeUI()
    {
        emailIsSet = false;
        _userName.text = string.Empty;
        _email.text = string.Empty;
        _password.text = string.Empty;
        _confirmPassword.text = string.Empty;
        // Listeners are removed before a new one is added. Since this runs on every enable,
        // skipping the removal would stack listeners and run ContinueClick several times per
        // click.
        _continueBtn.onClick.RemoveAllListeners();
        _continueBtn.onClick.AddListener(() => { ContinueClick(); });

        // The label is changed only when the player came from the intro panel. In every other case
        // it keeps whatever text it already had.
        if (GameHelper.Singleton.PreviousScene == SceneTypeEnum.Intro)
        {
            ContinueBtn.GetComponentInChildren<Text>(true).text = "Go back"; 
        }
    }

    /// <summary>
    /// From the intro panel, Continue returns there directly. Any other previous scene is routed
    /// through LoadPreviousScene.
    /// </summary>
    void ContinueClick()
    {
        if (GameHelper.Singleton.MsgBox) return;

        if (GameHelper.Singleton.PreviousScene == SceneTypeEnum.Intro)
        {
            LoadIntroScene();            
        }
        else
        {
            LoadPreviousScene();
        }
    }

    /// <summary>
    /// This decides the mode from the server's user record and then builds the UI. A failed request
    /// sends the player back to the intro panel once they press OK.
    /// </summary>
    void InitialCallback(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();

        if (success)
        {
            User user = JsonMapper.ToObject<User>(response);

            // The box is shown first and the controls are then locked. Its OK handler runs later,
            // on the button press, and re-enables them.
            if (user == null)
            {
                MessageBoxController.Show(MessageBoxIds.UserDoesNotExist, MsgBoxButtons.OK, MessageBoxOKResponse);
                ToggleUIControls(false);
                return;
            }

            // An account with an email counts as a full user. For example, an Email of "" or null
            // selects Guest mode.
            if (!string.IsNullOrEmpty(user.Email))
            {
                mode = ProfileMode.User;
                _email.text = user.Email;
                emailIsSet = true;
            }
            else
            {
                mode = ProfileMode.Guest;
            }

            // The mode must already be set here, because ToggleUIControls chooses which controls
            // to switch based on it.
            ToggleUIControls(true);

            SetupUI();

            _userName.text = user.UserName;
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponseForIntro);             
        }
    }

    public void Submit()
    {
        if (GameHelper.Singleton.MsgBox) return;

        Debug.Log("Submit button is pressed");

        ToggleUIControls(false);

        // If validation fails, ValidateUserName shows a box whose OK handler unlocks the controls
        // again.
        if (ValidateUserName())
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("UserName", _userName.text);
            Rest.POST("User/UpdateUserName", data, UserNameUpdateCallback, true);
        }
    }

    /// <summary>
    /// This is the callback for Register.
    /// </summary>
    void UpdateCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            Response responseData = JsonMapper.ToObject<Response>(response);

            if (!responseData.Success)
            {
                MessageBoxController.Show(MessageBoxIds.ProfileUpdateFail, responseData.Message, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {
                // The guest account now has credentials, so the guest token is removed. After
                // that, SkipRegistration in Login no longer replays it.
                PlayerPrefs.DeleteKey("GuestToken");

                MessageBoxController.Show(MessageBoxIds.ProfileUpdated, MsgBoxButtons.OK,
                    (MessageBoxIds id, DialogResult messageResult) =>
                    {
                        MessageBoxController.Close();
                        LoadPreviousScene();
                    }
                );
            }
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    public void Logout()
    {
        if (GameHelper.Singleton.MsgBox) return;       

        MessageBoxController.Show(MessageBoxIds.LogoutConfirmation, MsgBoxButtons.OK_CANCEL, MessageBoxOKResponseForLogout);       
    }

    /// <summary>
    /// Only NO counts as a cancel. Any other result disables the controls and starts the logout
    /// request, and the box is closed in both cases.
    /// </summary>
    void MessageBoxOKResponseForLogout(MessageBoxIds id, DialogResult result)
    {
        //CANCEL
        if (result == DialogResult.NO)
        {
            ToggleUIControls(true);            
        }
        else
        {
            ToggleUIControls(false);

            SpinnerController.Show();

            Rest.GET("Account/Logout", OnLogout, true);

        }
        MessageBoxController.Close();
    }

    void MessageBoxOKResponseForContinue(MessageBoxIds id, DialogResult result)
    {
        MessageBoxController.Close();

        //CANCEL
        if (result == DialogResult.NO)
        {
            ToggleUIControls(true);
        }
        else
        {
            LoadPreviousScene();
        }
    }

    /// <summary>
    /// loginRequired is checked before success, so a session the server already considers ended
    /// reports that state. Every outcome closes through MessageBoxOKResponseForLogoutDone, which
    /// returns to the intro panel.
    /// </summary>
    void OnLogout(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();

        if (loginRequired)
        {
            MessageBoxController.Show(MessageBoxIds.AlreadyLoggedout, MsgBoxButtons.OK, MessageBoxOKResponseForLogoutDone);
        }
        else if (success)
        {
            // The stored token and the shared user state are cleared only on a confirmed logout.
            PlayerPrefs.DeleteKey("Authorization");
            GameHelper.Singleton.ResetUser();
            MessageBoxController.Show(MessageBoxIds.LogoutSuccess, MsgBoxButtons.OK, MessageBoxOKResponseForLogoutDone);
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.LogoutFail, MsgBoxButtons.OK, MessageBoxOKResponseForLogoutDone);
        }
    }

    /// <summary>
    /// RefetchPuzzles is set on every logout outcome before leaving for the intro panel.
    /// </summary>
    private void MessageBoxOKResponseForLogoutDone(MessageBoxIds id, DialogResult result)
    {
        GameHelper.Singleton.RefetchPuzzles = true;
        MessageBoxController.Close();
        LoadIntroScene();        
    }

    void MessageBoxOKResponse(MessageBoxIds id, DialogResult result)
    {
        ToggleUIControls(true);
        MessageBoxController.Close();
    }

    void MessageBoxOKResponseForIntro(MessageBoxIds id, DialogResult result)
    {
        LoadIntroScene();
        MessageBoxController.Close();
    }

    /// <summary>
    /// This hides the profile panel, shows the intro panel and makes its CollapseButton visible.
    /// </summary>
    void LoadIntroScene()
    {
        gameObject.SetActive(false);
        IntroScene.SetActive(true);
        IntroScene.GetComponent<IntroController>().CollapseButton.SetActive(true);
    }

    /// <summary>
    /// The mode-specific controls are switched first and the common ones after. The final check
    /// then forces the email field back to read-only once an email has been set. For example, in
    /// User mode, passing true still leaves _email locked.
    /// </summary>
    void ToggleUIControls(bool enable)
    {
        if (mode == ProfileMode.Guest)
        {
            _registerBtn.interactable = enable;
            _password.interactable = enable;
            _confirmPassword.interactable = enable;
        }
        else
        {
            _submitBtn.interactable = enable;
        }

        _continueBtn.interactable = enable;
        _logOutBtn.interactable = enable;
        _userName.interactable = enable;
        _email.interactable = enable;

        if (emailIsSet)
        {       
            _email.interactable = false;
        }
    }

    /// <summary>
    /// The controls are unlocked as soon as the server answers, whatever its verdict. A successful
    /// rename sends the player to the intro panel on OK, while a failure keeps them here.
    /// </summary>
    void UserNameUpdateCallback(string response, bool success, bool loginRequired)
    {
        if (success)
        {
            Response responseData = JsonMapper.ToObject<Response>(response);

            if (!responseData.Success)
            {
                MessageBoxController.Show(MessageBoxIds.ProfileUpdateFail, responseData.Message, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {
                MessageBoxController.Show(MessageBoxIds.ProfileUpdated, MsgBoxButtons.OK, MessageBoxOKResponseForIntro);
            }

            ToggleUIControls(true);
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    /// <summary>
    /// The name must be non-empty and at most 30 characters. A 31-character name is rejected. Only
    /// the first failing check shows a box.
    /// </summary>
    bool ValidateUserName()
    {
        if (string.IsNullOrEmpty(_userName.text))
        {
            MessageBoxController.Show(MessageBoxIds.UserNameCannotBeEmpty, MsgBoxButtons.OK, MessageBoxOKResponse);           
            return false;
        }

        if (_userName.text.Length > 30)
        {
            MessageBoxController.Show(MessageBoxIds.UserNameMax, MsgBoxButtons.OK, MessageBoxOKResponse);           
            return false;
        }

        return true;
    }

    /**Guest User related methods below........**/    
    public void Register()
    {
        if (GameHelper.Singleton.MsgBox) return;

        Debug.Log("register is pressed");

        // The && operator stops at the first failing validator, so the player sees only one error
        // box at a time, in the order name, email, password.
        if (ValidateUserName() && ValidateEmail()  && ValidatePassword())
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("UserName", _userName.text);
            data.Add("Email", _email.text);
            data.Add("Password", _password.text);
            data.Add("ConfirmPassword", _confirmPassword.text);
            // All four fields are sent, including ConfirmPassword, even though ValidatePassword
            // has already checked that it matches.
            Rest.POST("User/Update", data, UpdateCallback, true);
        }
    }

    /// <summary>
    /// The password must be non-empty, between 6 and 12 characters inclusive, and exactly equal to
    /// the confirmation. string.Equals is ordinal and case-sensitive, so "Secret1" and "secret1" do
    /// not match.
    /// </summary>
    bool ValidatePassword()
    {
        if (string.IsNullOrEmpty(_password.text))
        {
            MessageBoxController.Show(MessageBoxIds.PasswordCannotBeEmpty, MsgBoxButtons.OK,
                (MessageBoxIds id, DialogResult btn) =>
                {
                    MessageBoxController.Close();
                }
            );
            return false;
        }

        if (_password.text.Length < 6 || _password.text.Length > 12)
        {
            MessageBoxController.Show(MessageBoxIds.PasswordCharacterRequirements, MsgBoxButtons.OK,
                (MessageBoxIds id, DialogResult btn) =>
                {
                    MessageBoxController.Close();
                }
            );
            return false;
        }

        if(!_password.text.Equals(_confirmPassword.text))
        {
            MessageBoxController.Show(MessageBoxIds.PasswordsMustMatch, MsgBoxButtons.OK,
                (MessageBoxIds id, DialogResult btn) =>
                {
                    MessageBoxController.Close();
                }
            );
            return false;
        }

        return true;
    }

    /// <summary>
    /// An empty field is rejected before the format check, so the two cases give different
    /// messages.
    /// </summary>
    bool ValidateEmail()
    {
        if (string.IsNullOrEmpty(_email.text))
        {
            MessageBoxController.Show(MessageBoxIds.EmailCannotBeEmpty, MsgBoxButtons.OK, MessageBoxOKResponse);           
            return false;
        }

        if (!_email.text.IsEmail())
        {
            MessageBoxController.Show(MessageBoxIds.EmailInvalid, MsgBoxButtons.OK, MessageBoxOKResponse);           
            return false;
        }

        return true;
    }

    /// <summary>
    /// Create and Store reopen their own panels through mainButtonsController. Any other previous
    /// scene, Intro included, falls back to the home button.
    /// </summary>
    void LoadPreviousScene()
    {
        if (GameHelper.Singleton.PreviousScene == SceneTypeEnum.Create)
        {
            mainButtonsController.CreateButtonClick();
        }
        else if (GameHelper.Singleton.PreviousScene == SceneTypeEnum.Store)
        {
            mainButtonsController.StoreButtonClick(false);
        }
        else
        {
            mainButtonsController.HomeButtonClick();
        }
    }
}
