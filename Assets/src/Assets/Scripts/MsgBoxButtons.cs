/*
 * Button sets a message box can show, from OK alone to none.
 */
namespace Assets.Scripts
{
    public enum MsgBoxButtons
    {
        OK,
        OK_CANCEL,
        YES_NO,
        YES_NO_CANCEL,
        RATING,
        NONE
    }
}
