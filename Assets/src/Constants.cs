/// <summary>
/// Shared fixed values: string keys such as SoundMute, GuestToken and Authorization, a 15-character
/// puzzle name limit, an award count of 5, and the 0.5-second Delay that the load coroutines wait.
/// </summary>
public static class Constants
{
    public const int PuzzleNameMaxLength = 15;
    public const string PlayerPrefsShowMyProfileForGuest = "ConfirmedContinue";
    public const string SoundMute = "SoundMute";
    public const string Authorization = "Authorization";
    public const string CreateNewPuzzle = "new";
    public const string GuestToken = "GuestToken";
    public const int BackButtonsClickAward = 5;
    public const string EarnedBoxes = "EarnedBoxes";
    public const string TutorialScene = "TutorialScene";

    public const float Delay = 0.5f;
    public const string EnableHints = "EnableHints";
    public const string IconsTexts = "IconsTexts";
}
