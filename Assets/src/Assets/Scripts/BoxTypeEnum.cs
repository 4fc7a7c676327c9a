/*
 * Box kinds that XmlSerializer writes as short codes such as gd or nm. The last two members carry
 * XmlIgnore instead of a code.
 */
using System.Xml.Serialization;

namespace Assets.Scripts
{
    public enum BoxTypeEnum
    {
        [XmlEnum("gd")]
        Grid,

        [XmlEnum("gn")]
        Green,

        [XmlEnum("r")]
        Red,

        [XmlEnum("y")]
        Yellow,

        [XmlEnum("bl")]
        Blue,

        [XmlEnum("p")]
        Purple,

        [XmlEnum("nm")]
        Asteroid,

        [XmlEnum("t")]
        Teleportation,

        [XmlEnum("m")]
        Magnet,

        [XmlEnum("l")]
        Police,

        [XmlEnum("ag")]
        Drone,

        [XmlEnum("b")]
        Bomb,

        [XmlEnum("c")]
        Clone,

        [XmlEnum("gl")]
        Incubator,

        /// <summary>
        /// ScrollItemController uses ProVersion and Container by their ToString names as product
        /// ids and PlayerPrefs keys.
        /// </summary>
        [XmlIgnoreAttribute]
        ProVersion,

        [XmlIgnoreAttribute]
        Container
    }
}
