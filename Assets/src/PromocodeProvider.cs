/*
 * Submits a promotional code, then shows the server's message and refreshes the item list when the
 * code is accepted. Submit disables the input and button and posts the code. Every message-box OK
 * path goes through MessageBoxOKResponse, which closes the box and re-enables the controls.
 * PurchaseInProgress on GameHelper is set on submit and cleared when the reply comes back.
 */
using Assets.Scripts;
using Entities;
using LitJson;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PromocodeProvider : MonoBehaviour
{
    public Rest Rest;
    public InputField PromoCode;
    public Button SubmitBtn;

    public void Submit()
    {
        if (GameHelper.Singleton.MsgBox)
        {
            return;
        }

        GameHelper.Singleton.PurchaseInProgress = true;

        Debug.Log("Submit button is pressed");
        // Controls are disabled before the empty check, so even the empty-code notice relies on
        // its OK handler to turn them back on.
        ToggleUIControls(false);

        if (string.IsNullOrEmpty(PromoCode.text))
        {
            MessageBoxController.Show(MessageBoxIds.EnterPromocode, MsgBoxButtons.OK, MessageBoxOKResponse);
            return;
        }

        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("PromoCode", PromoCode.text);

        // The exact text "enable hints" sets EnableHints locally before the request, whatever the
        // server then answers.
        if (PromoCode.text.Equals("enable hints"))
        {
            GameHelper.Singleton.EnableHints = true;
        }

        SpinnerController.Show();
        Rest.POST("PromoCode/Consume", data, PromocodeCallback);
    }

    private void PromocodeCallback(string response, bool success, bool loginRequired)
    {
        SpinnerController.Hide();
        GameHelper.Singleton.PurchaseInProgress = false;

        if (success)
        {
            GenericResponse<List<ItemBase>> consumeResponse = JsonMapper.ToObject<GenericResponse<List<ItemBase>>>(response);

            // Success here is the server's verdict on the code, separate from the transport-level
            // success flag checked above.
            if (!consumeResponse.Success)
            {
                MessageBoxController.Show(MessageBoxIds.PromocodeResponse, consumeResponse.Message, MsgBoxButtons.OK, MessageBoxOKResponse);
            }
            else
            {
                // Only an accepted code clears the field; a rejected one stays in place for
                // editing.
                PromoCode.text = string.Empty;
                MessageBoxController.Show(MessageBoxIds.PromocodeResponse, consumeResponse.Message, MsgBoxButtons.OK, MessageBoxOKResponse);
                
                // The names of the granted items go to the DynamicScrollViewController found on
                // this object or one of its parents.
                GetComponentInParent<DynamicScrollViewController>().UpdateUIForUserItems((from x in consumeResponse.Result select x.Name));
            }
        }
        else
        {
            MessageBoxController.Show(MessageBoxIds.ServerIsNotResponding, MsgBoxButtons.OK, MessageBoxOKResponse);
        }
    }

    private void MessageBoxOKResponse(MessageBoxIds id, DialogResult result)
    {
        MessageBoxController.Close();
        ToggleUIControls(true);
    }

    private void ToggleUIControls(bool enable)
    {
        SubmitBtn.interactable = enable;
        PromoCode.interactable = enable;
    }
}
