/*
 * Describes items in three layers. ItemBase holds the name, unlock cost, type and value. UserItem
 * adds how the user got it, and Item adds store ids and a price.
 */
namespace Entities
{
    public class ItemBase
    {
        public string Name { get; set; }
        /// <summary>
        /// Nullable, so an item can have no points cost.
        /// </summary>
        public int? PointsToUnlock { get; set; }
        public ItemType Type { get; set; }
        public int Value { get; set; }
    }

    public class UserItem : ItemBase
    {
        public AcquiredVia AcquiredVia { get; set; }
    }

    public class Item : ItemBase
    {
        public int Id { get; set; }
        public string iOSId { get; set; }
        public string AndroidId { get; set; }
        public decimal Price { get; set; }
    }

    public enum ItemType
    {
        Box,
        Slot,
        Hints
    }
}
