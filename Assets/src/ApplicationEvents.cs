/*
 * Handles the game returning from the background: it shows a spinner and asks Rest to check the
 * connection. The callback hides the spinner and records the result on GameHelper. If the check
 * fails, it shows a connection-required message box with no buttons, whose response only closes
 * it. A pause, or a resume while IsBackground is false, only sets IsBackground to true.
 */
using Assets.Scripts;
using UnityEngine;


public class ApplicationEvents :MonoBehaviour
{
    public Rest Rest;
    void OnApplicationPause(bool pauseStatus)
    {
        // check internet connection with every wake of game

        if (!pauseStatus && (GameHelper.Singleton.IsBackground))
        {
            Debug.Log("Application is in foreground");
        
            SpinnerController.Show();
            GameHelper.Singleton.IsBackground = false;
            Rest.CheckConnection(OnConnectionCheck);
        }
        else
        {
            GameHelper.Singleton.IsBackground = true;
        }
    }

    void OnConnectionCheck(bool result)
    {
    

        SpinnerController.Hide();
        // Any connection-required box still open from an earlier resume is closed first, so a
        // repeated failure replaces it instead of stacking a second one.
        if (MessageBoxController.LastMessageId == MessageBoxIds.InternetConnectionRequired)
            MessageBoxController.Close();
        if (!result)
        {
            // internet connection error
            GameHelper.Singleton.IsConnectionWorking = false;
            MessageBoxController.Close();
            MessageBoxController.Show(MessageBoxIds.InternetConnectionRequired, MsgBoxButtons.NONE, MessageBoxOKResponse, true);
        }
        else
        {
            GameHelper.Singleton.IsConnectionWorking = true;
        }

        
    }

    void MessageBoxOKResponse(MessageBoxIds id, DialogResult result)
    {
        MessageBoxController.Close();
    }

}
