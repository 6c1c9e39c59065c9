/*
 * Hosts the app's shell and owns one websocket client, to which the public methods hand connect,
 * send, photo update and connection checks, returning its results.
 */
using Mimichat.Views;
using Xamarin.Forms;
using Mimichat.Services;

namespace Mimichat
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        WebsocketClient websocketclient = new WebsocketClient();

        public AppShell()
        {
            InitializeComponent();
            // A "disconnect_and_empty" message on "msg.ui" from the current application
            // disconnects the client; other values are ignored here.
            MessagingCenter.Subscribe<Application,string>(Application.Current, "msg.ui", (sender, arg) => {

                if (arg == "disconnect_and_empty")
                {
                    websocketclient.Disconnect();
                }
            });
        }
        public void UpdatePhoto(string uri)
        {
            websocketclient.UpdatePhoto(uri);
        }
        public void ConnectChat()
        {
            websocketclient.ConnectChat();
        }
        public bool IsConnected()
        {
            return websocketclient.IsConnected();
        }
        public bool SendMessage(Message message)
        {
            return websocketclient.SendMessage(message);
        }

    }
    /// <summary>
    /// Shell item with no added behaviour.
    /// </summary>
    public class HiddenItem : ShellItem
    {
        public HiddenItem()
        {
        }
    }
}
