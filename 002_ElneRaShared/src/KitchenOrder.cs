/*
 * Defines the kitchen order and item records that LiteDB stores, plus a station description and
 * the hub path and method-name constants. An order owns its list of items, and each item carries
 * its own done flag and status.
 */
using System;
using System.Collections.Generic;
using LiteDB;

namespace ElneRa.Shared
{
    public class KitchenOrder
    {
        /// <summary>
        /// LiteDB treats a property named Id as the document key, so each new order gets a fresh
        /// GUID string unless one is assigned.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public decimal OrderNumber     { get; set; }
        public decimal TicketNumber    { get; set; }
        public string KdsStationAlias    { get; set; } = "";
        public string Table            { get; set; }
        public string CustomerName     { get; set; }
        /// <summary>
        /// Defaults to local time when the object is created, not UTC.
        /// </summary>
        public DateTime TimePlaced     { get; set; } = DateTime.Now;
        public string OrderType        { get; set; } = "";
        public string TakenBy          { get; set; }
        public DateTime FinishedTime   { get; set; }
        public List<KitchenOrderItem> Items { get; set; } = new();
        public string Note             { get; set; }
        public bool IsDone             { get; set; }
        /// <summary>
        /// These BsonIgnore flags are left out of stored documents, so after loading they read
        /// false or 0.
        /// </summary>
        [BsonIgnore] public bool IsRemoving   { get; set; }
        [BsonIgnore] public bool IsSelected   { get; set; }
        [BsonIgnore] public int CardIndex     { get; set; }
        /// <summary>
        /// Starts at -1 unless it is set.
        /// </summary>
        public int SplitIndex { get; set; } = -1;
    }

    public class KitchenOrderItem
    {
        public string ItemId           { get; set; } = Guid.NewGuid().ToString();
        public string ItemName         { get; set; } = "";
        public int Quantity            { get; set; }
        public bool IsDone             { get; set; }
        public KitchenItemStatus Status { get; set; }
        public List<string> Modifiers  { get; set; } = new();
        public string Station          { get; set; } = "";
    }

    public class StationDto
    {
        public int StationNumber { get; set; }
        public string StationAlias { get; set; } = string.Empty;
        public string NotificationSound { get; set; } = "default.wav";
    }

    public static class HubEndpoints
    {
        public const string OrderHubPath = "/orderHub";
        public const string OrdersUpdatedMethod = "OrdersUpdated";
    }

}
