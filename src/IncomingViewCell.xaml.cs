/*
 * Chat cell for incoming messages: each binding change resets a cached image to the bound
 * Message's profile, and tapping opens a popup image viewer.
 */
using System;
using Xamarin.Forms;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Mimichat.Views;

namespace Mimichat
{
	public partial class IncomingViewCell : ViewCell
	{
        readonly CachedImage cachedImage;
		public IncomingViewCell()
		{
			InitializeComponent();
            cachedImage = new CachedImage();
        }

        protected override void OnBindingContextChanged()
        {
            // Cleared first so a reused cell drops the previous message's picture, even when the
            // new context is not a Message.
            cachedImage.Source = null;
            var message = this.BindingContext as Message;
            if (message == null)
                return;
            cachedImage.Source = message.ObjAsv?.Profil;
            base.OnBindingContextChanged();
        }

        void OnTapped(object sender, EventArgs e)
        {
            // The tap parameter is cast with "as", so a non-UriImageSource parameter yields null.
            var image = (e as TappedEventArgs).Parameter as UriImageSource;
            PopupNavigation.Instance.PushAsync(new ViewImage(image));
        }
    }
}
