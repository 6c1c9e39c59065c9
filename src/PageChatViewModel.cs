/*
 * Keeps the visible chat for one room. It listens on MessagingCenter for incoming messages, user
 * lists and connection state, and builds outgoing messages from the entry text. Messages are
 * matched to user profiles through a dictionary keyed by each message's UniqIds, and whichever of
 * the two arrives first, the later one fills in the link. The Messages list is capped, and the
 * loading flag follows the connection messages.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmHelpers;
using Mimichat.Services;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Mimichat.Models;

namespace Mimichat
{
    public class PageChatViewModel : MvvmHelpers.BaseViewModel
    {
        public bool IsLoading
        {
            get => this.isloading;
            set => SetProperty(ref this.isloading, value);
        }


        public ObservableRangeCollection<Message> Messages { get; }

        Dictionary<string, User> UsersList = new Dictionary<string, User>();

        public string OutGoingText
        {
            get => this.outgoingText;
            set => SetProperty(ref this.outgoingText, value);
        }

        public ICommand SendCommand { get; set; }

        public ICommand LocationCommand { get; set; }

        public PageChatViewModel()
        {
            // The socket's thread sends these; the bound list and flags change on the main thread.
            MessagingCenter.Subscribe<WebsocketClient, Message>(this, "message", (sender, arg) => Device.BeginInvokeOnMainThread(() =>
            {
                // A message whose id is not in the user list yet throws here. The exception is
                // swallowed, ObjAsv keeps its current value, and the list_users handler fills it
                // in later.
                try { arg.ObjAsv = UsersList[arg.UniqIds]; } catch (Exception) { }
                Messages.Add(arg);
                // Keeps at most 50 entries: adding the 51st drops the oldest at index 0, leaving
                // 50.
                if (Messages.Count>50) { Messages.RemoveAt(0); }
            }));
            MessagingCenter.Subscribe<WebsocketClient, JToken>(this, "list_users", (sender, arg) => Device.BeginInvokeOnMainThread(() =>
            {
                // Each property of the JSON object is one user, and its name is the id that
                // messages carry in UniqIds.
                foreach (KeyValuePair<string, JToken> item in (JObject)arg)
                {
                    User asv= new User
                    {
                        Nick = arg[item.Key]["user"].ToString(),
                        Age = arg[item.Key]["age"].ToString(),
                        Gender = arg[item.Key]["sex"].ToString(),
                        City = arg[item.Key]["city"].ToString(),
                    };
                    asv.Profil = "";
                    // If the profil entry is missing, the indexer yields null and ToString throws,
                    // so Profil keeps the empty default.
                    try { asv.Profil = arg[item.Key]["profil"].ToString(); } catch (Exception) { }
                    // The indexer replaces any earlier entry under the same id, so a repeated list
                    // refreshes profiles.
                    UsersList[item.Key] = asv;
                    // Links this profile to messages that arrived before this user was known.
                    foreach(Message m in Messages)
                    {
                        if (m.UniqIds==item.Key)
                        {
                            m.ObjAsv = UsersList[item.Key];
                        }
                    }
                }
            }));  //we get our current user_list
            MessagingCenter.Subscribe<Application, string>(Application.Current, "msg.ui", (sender, arg) => Device.BeginInvokeOnMainThread(() => { if (arg == "connected") { IsLoading = false; } }));
            // On disconnect_and_empty the history is cleared and the loading state is restored, as
            // at start-up.
            MessagingCenter.Subscribe<Application, string>(Application.Current, "msg.ui", (sender, arg) => { if (arg == "disconnect_and_empty") { Messages.Clear(); IsLoading = true; } });
            Messages = new ObservableRangeCollection<Message>();

            SendCommand = new Command(() =>
            {
                Message message = new Message
                {
                    FromNick = Settings.Pseudo,
                    ToNick = "#general",
                    Text = OutGoingText,
                    IsIncoming = false,
                    MessageDateTime = DateTime.Now,
                };
                // Clears the entry once the message is handed over; one not sent stays in the entry.
                if (((AppShell)Application.Current.MainPage)?.SendMessage(message) == true)
                    this.OutGoingText = "";
            });

            LocationCommand = new Command(() =>
            {
            });
        }


        private bool isloading = true;
        private string outgoingText = string.Empty;

        public void InitializeMock()
        {
        }
    }


}
