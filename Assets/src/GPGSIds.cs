/// <summary>
/// Google Play Games achievement ID strings, one constant for each of levels 1 through 5.
/// </summary>
public static class GPGSIds
{
    public const string achievement_level_1 = "ACHIEVEMENT_LEVEL_1_ID";
    public const string achievement_level_2 = "ACHIEVEMENT_LEVEL_2_ID";
    public const string achievement_level_3 = "ACHIEVEMENT_LEVEL_3_ID";
    public const string achievement_level_4 = "ACHIEVEMENT_LEVEL_4_ID";
    public const string achievement_level_5 = "ACHIEVEMENT_LEVEL_5_ID";
}
