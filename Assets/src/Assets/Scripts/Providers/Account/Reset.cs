/*
 * Sends the user's email to the account forget endpoint and reports the outcome in a message box.
 * ForgetPassword checks the field, shows the spinner and posts the request. ForgotPasswordCallback
 * hides the spinner and shows either the server's own message or a server-not-responding notice.
 */
using Assets.Scripts;
using Entities;
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Providers.Account
{
    public class Reset : MonoBehaviour
    {
        public Rest Rest;
        public InputField UserName;

        public void ForgetPassword()
        {
            // Ignores the press while GameHelper has a message box up, so repeated taps cannot
            // stack dialogs or send duplicate requests.
            if (GameHelper.Singleton.MsgBox)
            {
                return;
            }

            Debug.Log("Forget password is pressed");
 
            // An empty field stops here with a notice, so no request is sent and the spinner never
            // appears.
            if (string.IsNullOrEmpty(UserName.text))
            {

                MessageBoxController.Show(MessageBoxIds.EmailCannotBeEmpty, MsgBoxButtons.OK, (id, btn) =>
                {
                    MessageBoxController.Close();
                });

                return;
            }

            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Email", UserName.text);

            SpinnerController.Show();
            Rest.POST("Account/Forget", data, ForgotPasswordCallback);
        }

        private void ForgotPasswordCallback(string response, bool success, bool loginRequired)
        {
            // The spinner is hidden first, before either branch, so it never stays up after a
            // reply.
            SpinnerController.Hide();

            if (success)
            {
                // The Message from the parsed reply is shown exactly as the server sent it.
                Response forgetResponse = JsonMapper.ToObject<Response>(response);

                MessageBoxController.Show(MessageBoxIds.ForgotPasswordResponse, forgetResponse.Message, MsgBoxButtons.OK, (id, btn) =>
                {
                    MessageBoxController.Close();
                });
            }
            else
            {
                MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, (id, btn) =>
                {
                    MessageBoxController.Close();
                });
            }
        }

    }
}
