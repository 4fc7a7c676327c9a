/*
 * Arrow directions that XmlSerializer writes as one-letter codes, with None written as n.
 */
using System.Xml.Serialization;

namespace Assets.Scripts
{
    public enum Arrow
    {
        [XmlEnum("n")]
        None,

        [XmlEnum("l")]
        arrow_left,

        [XmlEnum("r")]
        arrow_right,

        [XmlEnum("u")]
        arrow_up,

        [XmlEnum("d")]
        arrow_down
    }
}
