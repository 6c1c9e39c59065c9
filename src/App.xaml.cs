/*
 * Starts the app: registers the mock data store and creates it at once, shows the shell as the
 * main page, and gives the session setting an app id generated from device info when the session
 * is empty.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mimichat.Views;
using Mimichat.Services;
using Mimichat.Clients.UserApp;
using Mimichat.Clients.UserApp.Converters;
using Plugin.DeviceInfo;
using DeviceInfo = Plugin.DeviceInfo.CrossDeviceInfo;
using Mimichat.Models;

namespace Mimichat
{
    public partial class App : Application
    {
        /// <summary>
        /// Static user identity shared by the whole app; these start empty or null until other code
        /// fills them.
        /// </summary>
        public static string mynick = "";
        public static string myid = "";
        public static User me = null;
        public static string _variable { get; set; }
        public App()
        {

            InitializeComponent();
            DependencyService.Register<MockDataStore>();
            // Created now, so that the store hears every "AddItem" from the start.
            DependencyService.Get<MockDataStore>();
          
            MainPage = new AppShell();

            // Only an empty session is replaced, so any existing value is kept.
            if (Settings.Session == string.Empty)
            {
               
                Settings.Session = DeviceInfo.Current.GenerateAppId();
            }
        }
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

    }
}
