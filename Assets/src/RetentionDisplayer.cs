/*
 * Holds a retention point count until it is time to show it. When the count is positive,
 * DisplayRetention loads the drone messenger prefab from Resources, spawns it at the origin and
 * passes it the points. SetRetentionPoints must therefore run first, and a count of zero or below
 * shows nothing.
 */
using Assets.Scripts;
using UnityEngine;

public class RetentionDisplayer : MonoBehaviour
{
    #region Private Variables
    private int _retentionPoints;
    #endregion

    #region Public Methods
    public void SetRetentionPoints(int points)
    {
        _retentionPoints = points;
    }

    public void DisplayRetention()
    {
        if (_retentionPoints > 0)
        {
            GameObject messenger = Resources.Load("Prefabs/DroneMessenger", typeof(GameObject)) as GameObject;
            messenger = Instantiate(messenger, new Vector3(0f, 0f, 0f), Quaternion.identity);
            messenger.GetComponent<DroneMessengerController>().ShowRetentionPoints(_retentionPoints);
        }
    }
    #endregion
}
