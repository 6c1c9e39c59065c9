using System.Collections.Generic;
using Mimichat.Models;
using Mimichat.Views;
using Xamarin.Forms;

namespace Mimichat.Services
{
    /// <summary>
    /// In-memory store of items; it keeps each Item that NewItemPage hands on with "AddItem".
    /// </summary>
    public class MockDataStore
    {
        public List<Item> Items { get; } = new List<Item>();

        public MockDataStore()
        {
            MessagingCenter.Subscribe<NewItemPage, Item>(this, "AddItem", (sender, item) => Items.Add(item));
        }
    }
}
