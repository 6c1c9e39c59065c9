using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mimichat
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutgoingViewCell : Xamarin.Forms.ViewCell
    {
        private readonly FFImageLoading.Forms.CachedImage cachedImage;

        public OutgoingViewCell()
        {
            InitializeComponent();
            cachedImage = new FFImageLoading.Forms.CachedImage();
        }

        protected override void OnBindingContextChanged()
        {
            // Cleared first so a reused cell whose new context is not a Message shows no photo
            // from its previous row.
            cachedImage.Source = null;
            if (!(BindingContext is Message message))
            {
                return;
            }
            cachedImage.Source = message.ObjAsv?.Profil;
            base.OnBindingContextChanged();
        }

        void OnTapped(object sender, EventArgs e)
        {
            // The parameter is the profile picture from the converter binding in the XAML, a
            // UriImageSource; the popup is given its address, null when there is no picture.
            string uri = (((TappedEventArgs)e).Parameter as UriImageSource)?.Uri.ToString();
            Console.WriteLine("Afficher photo !!!! " + uri );
            PopupNavigation.Instance.PushAsync(new Views.AddPicturePage(uri),true);
        }
    }
}
