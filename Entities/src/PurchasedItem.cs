/*
 * Records one store purchase: which item, which store, when it happened, and a hash string.
 */
namespace Entities
{
    using System;
    using Entities;
    using System.Security.Cryptography;

    /// <summary>
    /// Represents a purchase made
    /// </summary>
    public class PurchasedItem
    {
        public int ItemId { get; set; }
        public Store StoreType { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>
    /// iOS is zero, so an unset StoreType reads as iOS.
    /// </summary>
    public enum Store
    {
        iOS,
        Android
    }
}
