/// <summary>
/// Two-value enum of adjustment kinds: Transform is 0 and Patch is 1.
/// </summary>
public enum AdjustmentType
{
    Transform,
    Patch,
}
