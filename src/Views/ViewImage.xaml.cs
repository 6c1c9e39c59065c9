/*
 * Popup page that shows a single image, held as its BindingContext, built either from a URL string
 * or from an image source the caller supplies. All lifecycle, animation, back-button and
 * background-click overrides simply return or call the PopupPage base behaviour. The tap handler
 * dismisses the popup by closing every popup on the stack with animation.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mimichat.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewImage : PopupPage
    {
        /// <summary>
        /// new Uri rejects a null or non-absolute string with an exception, so the page is never
        /// built from one.
        /// </summary>
        public ViewImage(String uri)
        {
            InitializeComponent();
           
            // TimeSpan(1, 0, 0) is one hour, so the downloaded image is reused from the cache for
            // that long.
            BindingContext = new UriImageSource {
                Uri = new Uri(uri),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(1, 0, 0)
            };
        }

        /// <summary>
        /// The caller's source is used as given, keeping its own caching settings.
        /// </summary>
        public ViewImage(UriImageSource uri)
        {
            InitializeComponent();

            BindingContext = uri;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
        }
        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }
        protected override void OnDisappearingAnimationBegin()
        {
            base.OnDisappearingAnimationBegin();
        }
        protected override void OnDisappearingAnimationEnd()
        {
            base.OnDisappearingAnimationEnd();
        }

        protected override Task OnAppearingAnimationBeginAsync()
        {
            return base.OnAppearingAnimationBeginAsync();
        }
        protected override Task OnAppearingAnimationEndAsync()
        {
            return base.OnAppearingAnimationEndAsync();
        }
        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return base.OnDisappearingAnimationBeginAsync();
        }
        protected override Task OnDisappearingAnimationEndAsync()
        {
            return base.OnDisappearingAnimationEndAsync();
        }

        /// <summary>
        /// The base result decides whether the back press counts as handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
          
           return base.OnBackButtonPressed();
        }
        
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Closes all popups on the stack, not only this one.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
           PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
