/*
 * Drives the item list screen. LoadItemsCommand empties and refills Items from the data store.
 * Choosing an item, through SelectedItem or ItemTapped, navigates to the detail page with the
 * item's Id in the query string, and the add command navigates to the new-item page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using lanreTor.Models;
using lanreTor.Views;
using Xamarin.Forms;

namespace lanreTor.ViewModels
{
	public class ItemsViewModel : BaseViewModel
	{
		private Item _selectedItem;

		public ObservableCollection<Item> Items { get; }
		public Command LoadItemsCommand { get; }
		public Command AddItemCommand { get; }
		public Command<Item> ItemTapped { get; }

		public ItemsViewModel()
		{
			Title = "Browse";
			Items = new ObservableCollection<Item>();
			LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

			ItemTapped = new Command<Item>(OnItemSelected);
			AddItemCommand = new Command(OnAddItem);
		}

		async Task ExecuteLoadItemsCommand()
		{
			IsBusy = true;

			try
			{
				// Clearing before the await means the list is empty while loading, and it stays
				// empty if the fetch throws, since the error is swallowed.
				Items.Clear();
				var items = await DataStore.GetItemsAsync(true);
				foreach (var item in items)
				{
					Items.Add(item);
				}
			}
			catch (Exception)
			{
			}
			finally
			{
				IsBusy = false;
			}
		}

		public void OnAppearing()
		{
			IsBusy = true;
			// Setting null runs OnItemSelected, which returns at once, so the selection is reset
			// without navigating.
			SelectedItem = null;
		}

		public Item SelectedItem
		{
			get => _selectedItem;
			set
			{
				SetProperty(ref _selectedItem, value);
				OnItemSelected(value);
			}
		}

		private async void OnAddItem(object obj)
		{
			await Shell.Current.GoToAsync(nameof(NewItemPage));
		}

		/// <summary>
		/// The query key is the ItemId property name picked up by ItemDetailViewModel's
		/// QueryProperty; for example, Id "5" gives "ItemDetailPage?ItemId=5".
		/// </summary>
		async void OnItemSelected(Item item)
		{
			if (item == null)
				return;

			// This will push the ItemDetailPage onto the navigation stack
			await Shell.Current.GoToAsync($"{nameof(ItemDetailPage)}?{nameof(ItemDetailViewModel.ItemId)}={item.Id}");
		}
	}
}
