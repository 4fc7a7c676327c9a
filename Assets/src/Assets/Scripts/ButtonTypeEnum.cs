/*
 * Button kinds, with None as the default zero value.
 */
namespace Assets.Scripts
{
    public enum ButtonTypeEnum
    {
        None,
        Move,
        Delete,
        Test,
        Save,
        Load,
        Stop,
        Cloud,
        ChangeBG,
        Tip
    }
}
