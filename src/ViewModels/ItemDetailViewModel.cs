/*
 * Holds one item's fields for the detail view, filled from the data store when Shell navigation
 * supplies an ItemId query value. Assigning ItemId starts a background load that copies the stored
 * item's Id, Text and Description.
 */
using System;
using lanreTor.Models;
using lanreTor.Views;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
	[QueryProperty(nameof(ItemId), nameof(ItemId))]
	public class ItemDetailViewModel : BaseViewModel
    {
        private string itemId;
        private string text;
        private string description;
        public string Id { get; set; }

        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }

        public string ItemId
        {
            get
            {
                return itemId;
            }
            set
            {
                itemId = value;
                LoadItemId(value);
            }
        }

        /// <summary>
        /// The ItemId setter does not await this, so the fields update some time after navigation.
        /// Id changes raise no notification, and any failure, such as a missing item, leaves every
        /// field as it was.
        /// </summary>
        public async void LoadItemId(string itemId)
        {
            try
            {
                var item = await DataStore.GetItemAsync(itemId);
                Id = item.Id;
                Text = item.Text;
                Description = item.Description;
            }
            catch (Exception)
            {
            }
        }
    }
}
