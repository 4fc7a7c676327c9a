namespace Assets.Scripts
{
    /// <summary>
    /// The callbacks check for YES_OK to detect confirmation. Both NO and CANCEL take the other
    /// branch.
    /// </summary>
    public enum DialogResult
    {
        //The dialog's return value is IDOK (usually sent from a button labeled Yes).
        YES_OK,

        //The dialog's return value is IDNO (usually sent from a button labeled No).
        NO,

        //The dialog's return value is IDCANCEL (usually sent from a button labeled Cancel).
        CANCEL
    }
}
