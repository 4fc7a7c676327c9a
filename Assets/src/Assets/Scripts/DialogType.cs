/*
 * Dialog kinds: plain information, text input, or a rating prompt.
 */
namespace Assets.Scripts
{
    public enum DialogType
    {
        Info,
        Input,
        Rating
    }
}
