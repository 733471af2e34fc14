// Item.cs: the sample item of the item list/detail view models and their IDataStore.
using System;

namespace lanreTor.Models
{
    /// <summary>
    /// An item of the data store: its id (the query parameter of the detail page) and text.
    /// </summary>
    public class Item
    {
        public string Id { get; set; }
        public string Text { get; set; }
        public string Description { get; set; }
    }
}
