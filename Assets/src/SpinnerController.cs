/*
 * Keeps at most one spinner on screen through static state. Show instantiates the Prefabs/Spinner
 * resource unless one is flagged as displayed, and Hide clears the flag and destroys it.
 */
using UnityEngine;

public class SpinnerController : MonoBehaviour
{
    static bool _isDisplayed = false;
    static GameObject _spinner;

    public static void Show()
    {
        if(_isDisplayed)
        {
            return;
        }

        _spinner = (GameObject)Instantiate(Resources.Load("Prefabs/Spinner"));
        _isDisplayed = true;
        _spinner.SetActive(true);
    }

    /// <summary>
    /// Repeated Hide calls only reset the flag, since a destroyed Unity object compares equal to
    /// null.
    /// </summary>
    public static void Hide()
    {
        _isDisplayed = false;
        if (_spinner != null)
        {
            Destroy(_spinner);
        }
    }
}
