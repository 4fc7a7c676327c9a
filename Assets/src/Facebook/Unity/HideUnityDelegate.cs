/*
 * Callback told whether Unity is currently shown, through isUnityShown.
 */
namespace Facebook.Unity
{
    public delegate void HideUnityDelegate(bool isUnityShown);
}
