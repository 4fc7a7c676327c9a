/*
 * Drives the registration panel. It resets the form when shown, checks the fields locally and
 * posts them to Account/Register. On success it stores the token and user details in PlayerPrefs
 * and GameHelper, then switches to the intro panel. Controls stay disabled while a check or
 * request is pending and are re-enabled by the handler that closes the resulting message box.
 * GoBack swaps this panel for the login panel without sending any request.
 */
using Assets.Scripts;
using Entities;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Register : MonoBehaviour
{
    public Rest Rest;
    public InputField UserName;
    public InputField Password;
    public InputField ConfirmPassword;
    public Button RegisterBtn;
    public Button GoBackBtn;
    public GameObject IntroScene;
    public GameObject LoginScene;

    /// <summary>
    /// Each time the panel is enabled, the camera is reset to size 5 with no rotation, the intro's
    /// main buttons are hidden and the fields are cleared, so nothing from an earlier attempt
    /// remains.
    /// </summary>
    void OnEnable()
    {
        Camera.main.orthographicSize = 5f;
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        IntroScene.GetComponent<IntroController>().mainButtonsController.HideButtonPanel();

        UserName.text = string.Empty;
        Password.text = string.Empty;
        ConfirmPassword.text = string.Empty;

        ToggleUIControls(true);
    }

    void Start()
    {
    }


    public void RegisterUser()
    {
        if (GameHelper.Singleton.MsgBox)
        {
            return;
        }

        Debug.Log("Registration button is pressed");
        ToggleUIControls(false);

        // Checks run in order and stop at the first failure, so each press shows at most one
        // message.
        bool isValid = true;

        if (string.IsNullOrEmpty(UserName.text))
        {
            MessageBoxController.Show(MessageBoxIds.EmailCannotBeEmpty, MsgBoxButtons.OK, (id, btn) =>
            {
                MessageBoxController.Close();
            });

            isValid = false;
        }
        else if (string.IsNullOrEmpty(Password.text))
        {
            MessageBoxController.Show(MessageBoxIds.PasswordCannotBeEmpty, MsgBoxButtons.OK, (id, btn) =>
            {
                MessageBoxController.Close();
            });

            isValid = false;
        }
        else if (Password.text.Length < 6 || Password.text.Length > 12)
        {
            MessageBoxController.Show(MessageBoxIds.PasswordCharacterRequirements, MsgBoxButtons.OK, (id, btn) =>
            {
                MessageBoxController.Close();
            });

            isValid = false;
        }
        else if (!Password.text.Equals(ConfirmPassword.text))
        {
            MessageBoxController.Show(MessageBoxIds.PasswordsMustMatch, MsgBoxButtons.OK, (id, btn) =>
            {
                MessageBoxController.Close();
            });

            isValid = false;
        }

        if (isValid)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Email", UserName.text);
            data.Add("Password", Password.text);
            data.Add("ConfirmPassword", ConfirmPassword.text);
            data.Add("DeviceType", GameHelper.Singleton.DeviceType);

            SpinnerController.Show();
            Rest.POST("Account/Register", data, RegisterCallback, false);
        }
        else
        {
            // A failed check re-enables the controls at once, because its message box closes with
            // a plain Close that leaves them untouched.
            ToggleUIControls(true);
        }
    }

    private void RegisterCallback(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();

        if (success)
        {
            // A transport success can still carry a rejected registration, which Success on the
            // parsed reply reports.
            AuthenticationResponse authResponse = JsonMapper.ToObject<AuthenticationResponse>(response);

            if (!authResponse.Success)
            {
                MessageBoxController.Show(MessageBoxIds.RegistrationResponse, authResponse.Message, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {
                // The token is kept in PlayerPrefs under Authorization, so it persists on the
                // device between sessions.
                PlayerPrefs.SetString("Authorization", authResponse.Token.ToString());
                Debug.Log("Authorization code stored");
                // GameHelper is updated before the welcome box opens, so UserName is already set
                // when it is passed to that box.
                GameHelper.Singleton.IsRegistered = true;
                GameHelper.Singleton.UserId = authResponse.UserId;
                GameHelper.Singleton.UserName = authResponse.UserName;

                MessageBoxController.Show(MessageBoxIds.Registered, MsgBoxButtons.OK, (id, btn) =>
                {
                    // Retention from the reply is captured in this closure and used only after the
                    // user presses OK.
                    MessageBoxOKResponseForRegistered(id, btn, authResponse.Retention);
                }, true, GameHelper.Singleton.UserName);
            }
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    private void MessageBoxOKResponseForRegistered(MessageBoxIds id, DialogResult btn, UserRetention retention)
    {
        ToggleUIControls(true);
        MessageBoxController.Close();
        LoadIntroScene(retention);
    }

    private void MessageBoxOKResponse(MessageBoxIds id, DialogResult btn)
    {
        ToggleUIControls(true);
        MessageBoxController.Close();
    }

    private void LoadIntroScene(UserRetention userRetention)
    {
        // Marks the user as logged in, hides this panel and shows the intro with the retention
        // data from the reply.
        GameHelper.Singleton.IsLoggedIn = true;
        gameObject.SetActive(false);
        IntroScene.SetActive(true);
        IntroScene.GetComponent<IntroController>().ShowRetention(userRetention);
    }

    private void ToggleUIControls(bool enable)
    {
        RegisterBtn.interactable = enable;
        UserName.interactable = enable;
        Password.interactable = enable;
        ConfirmPassword.interactable = enable;
        GoBackBtn.interactable = enable;
    }

    /// <summary>
    /// Returns to the login panel without a request. The fields are left as they are, and OnEnable
    /// clears them the next time this panel opens.
    /// </summary>
    public void GoBack()
    {
        gameObject.SetActive(false);
        LoginScene.SetActive(true);
    }
}
