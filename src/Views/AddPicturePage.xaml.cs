using Newtonsoft.Json.Linq;
using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Mimichat.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddPicturePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set only by the uri constructor; decides whether back button and background taps may
        /// close the popup.
        /// </summary>
        bool fromPopup = false;
        public AddPicturePage()
        {
            InitializeComponent();
            // The null and empty checks on Profil fall through to the generated avatar, which has no
            // nick while no profile is loaded.
            if (App.me != null && App.me.Profil != "" && App.me.Profil != null)
            {
                BindingContext = App.me.Profil;
            }
            else
            {
                BindingContext = "https://api.adorable.io/avatars/115/abott@" + App.me?.Nick;
            }
        }

        /// <summary>
        /// Opened from another popup with a known image address, this popup can be dismissed
        /// normally.
        /// </summary>
        public AddPicturePage(string uri)
        {
            InitializeComponent();
            BindingContext = uri;

            fromPopup = true;
        }

        protected override void OnAppearing()
        {
            // Invoked when the page is navigated to and Appears on the screen.
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Invoked when the page is closed and disappears from the screen.
            base.OnDisappearing();
        }

        protected override void OnAppearingAnimationBegin()
        {
            // Invoked when the page starts the appearing animation.
            base.OnAppearingAnimationBegin();
        }

        protected override void OnAppearingAnimationEnd()
        {
            // Invoked when the page has finished the appearing animation.
            base.OnAppearingAnimationEnd();
        }

        protected override void OnDisappearingAnimationBegin()
        {
            // Invoked when the page starts the disappearing animation.
            base.OnDisappearingAnimationBegin();
        }

        protected override void OnDisappearingAnimationEnd()
        {
            // Invoked when the page has finished the disappearing animation.
            base.OnDisappearingAnimationEnd();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationBeginAsync()
        {
            // Invoked after the appearing animation has been initiated (Use this instead of OnAppearingAnimationBegin() for async operations).
            return base.OnAppearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            // Invoked after the appearing animation has finished (Use this instead of OnAppearingAnimationEnd() for async operations).
            return base.OnAppearingAnimationEndAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync()
        {
            // Invoked after the disappearing animation has been initiated (Use this instead of OnDisappearingAnimationBegin() for async operations).
            return base.OnDisappearingAnimationBeginAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationEndAsync()
        {
            // Invoked after the disappearing animation has finished (Use this instead of OnDisappearingAnimationEnd() for async operations).
            return base.OnDisappearingAnimationEndAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Prevent hardware back button.
            try
            {
                // Without fromPopup, returning true swallows the hardware back press so the user
                // must use the Retour button.
                if (fromPopup)
                {
                    return base.OnBackButtonPressed();
                }
                return true;
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want the page to be dismissed when the background is clicked.
            if(fromPopup== false)
            {
                // Returning false keeps the popup open when the background is tapped, unless
                // opened via the uri constructor.
                return false;
            }
            try
            {
                return base.OnBackgroundClicked();
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        async void TakeViaCamera(object sender, EventArgs e)
        {
            // A null result (capture cancelled) is passed on; SendPhoto does nothing for a null
            // file.
            var s = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
            {
                PhotoSize = PhotoSize.Custom,
                CustomPhotoSize = 90,
                CompressionQuality = 92
            });
            // SendPhoto reports failure as false, which is ignored here.
            await SendPhoto(s);
        }

        async void TakeViaGalerie(object sender, EventArgs e)
        {
            var s = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Custom,
                CustomPhotoSize = 90,
                CompressionQuality = 92
            });
            await SendPhoto(s);
        }

        void GetBack(object sender, EventArgs e)
        {
            // Navigation and popup removal are started without awaiting, so the popup may close
            // before the shell route finishes.
            Shell.Current.GoToAsync("//main", true);
            try
            {
                PopupNavigation.Instance.PopAllAsync(true);
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true when file is null or the reply is not usable JSON; false only when the
        /// upload or something outside the inner try throws.
        /// </summary>
        private async Task<bool> SendPhoto(MediaFile file)
        {
            try
            {
                if (file != null)
                {
                    var response = await CrossFileUploader.Current.UploadFileAsync(Settings.UploadUrl, new FilePathItem("file", file.Path), new Dictionary<string, string>(), new Dictionary<string, string>());
                    try
                    {
                        // The reply must be JSON with a "result" field equal to "ok" and a "name"
                        // field; anything else leaves the picture unchanged.
                        var result = JObject.Parse(response.Message);
                        if (result["result"].ToString() == "ok")
                        {
                            // The stored name is appended to the image folder, so a name "a.jpg"
                            // gives ".../v2/images/a.jpg".
                            string url = Settings.ImagesUrl + result["name"].ToString();
                            // Rebinding shows the new picture at once; the shell is updated only
                            // if the main page is an AppShell.
                            this.BindingContext = url;
                            ((AppShell)Application.Current.MainPage)?.UpdatePhoto(url);
                        }
                    }
                    catch (Exception ex)
                    {
                        //Not JSON
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
