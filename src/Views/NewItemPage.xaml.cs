/*
 * Modal page that edits a new Item starting from placeholder text; Save broadcasts it as "AddItem"
 * and closes, while Cancel closes without sending anything.
 */
using System;
using System.ComponentModel;
using Mimichat.Models;
using Xamarin.Forms;

namespace Mimichat.Views
{
    [DesignTimeVisible(false)]
    public partial class NewItemPage : ContentPage
    {
        public Item Item { get; set; }

        public NewItemPage()
        {
            InitializeComponent();

            Item = new Item
            {
                Text = "Item name",
                Description = "This is an item description."
            };

            // Binding to the page itself lets bindings reach the item's fields through the Item
            // property.
            BindingContext = this;
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            // Subscribers receive the Item instance the bindings have been editing, with the
            // user's changes.
            MessagingCenter.Send(this, "AddItem", Item);
            await Navigation.PopModalAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
