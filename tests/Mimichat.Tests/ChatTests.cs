using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Mimichat.Services;
using Mimichat.Views;
using Newtonsoft.Json.Linq;
using Phone;
using Xamarin.Forms;
using Xunit;

namespace Mimichat.Tests
{
    /// <summary>
    /// The chat's jobs, worked as one user would through one app on the server stand-in; a raw
    /// websocket plays each other user.
    /// </summary>
    public partial class ChatTests
    {
        static readonly AppShell shell = TestPhone.Start(TestPhone.Server);
        /// <summary>
        /// Captured once, after the start, so the constructor can make it Application.Current again
        /// before each test.
        /// </summary>
        static readonly Application app = Application.Current;
        /// <summary>
        /// Every message the added handler has seen, in arrival order; the socket's thread adds to
        /// it while a test polls, so both sides take its lock.
        /// </summary>
        static readonly List<Message> handled = new List<Message>();
        /// <summary>
        /// Starts true and is and-ed with each addition's check, so one addition off the main
        /// thread turns it false for the rest of the run.
        /// </summary>
        static bool addedOnMainThread = true;

        static ChatTests()
        {
            // Messages are added on the socket's thread. A test acts on a message only once this
            // handler, added after the page's and the list's own, has seen it: acting on the
            // chat while the list is still handling the change would throw.
            ViewModel.Messages.CollectionChanged += (sender, e) =>
            {
                lock (handled)
                {
                    // Removals and resets carry no NewItems, so they add nothing and cannot clear
                    // the flag.
                    handled.AddRange(e.NewItems?.Cast<Message>() ?? Enumerable.Empty<Message>());
                    addedOnMainThread &= e.NewItems == null || !Device.IsInvokeRequired;
                }
            };
        }

        public ChatTests() => Application.Current = app;

        /// <summary>
        /// Reached through the shell's second item rather than the shown page, so the chat page and
        /// its view model can be read while the login page is shown.
        /// </summary>
        static PageChat Chat => (PageChat)shell.Items[1].CurrentItem.CurrentItem.Content;
        static PageChatViewModel ViewModel => (PageChatViewModel)Chat.BindingContext;
        static Entry SendEntry => Chat.FindByName<Entry>("SendEntry");

        /// <summary>
        /// Logging out is selecting the shell's last flyout item, as from the menu.
        /// </summary>
        static void LogOut() => ((IShellController)shell).OnFlyoutItemSelected(shell.Items.Last());

        /// <summary>Logs out first when not on a login page, then logs in from the login page shown.</summary>
        static void LogIn()
        {
            if (!(shell.CurrentPage is LoginPage))
                LogOut();
            SubmitLogIn();
            // Logged in means the chat page has stopped loading and App.me is set.
            TestPhone.Until(() => !ViewModel.IsLoading && App.me != null);
        }

        static void SubmitLogIn()
        {
            var login = (LoginPage)shell.CurrentPage;
            login.FindByName<Entry>("Pseudo").Text = "alice";
            login.FindByName<Entry>("Age").Text = "25";
            // Index 1 of the gender picker is what Settings keeps as Sexe 1 and the server lists
            // as "Femme".
            login.FindByName<Picker>("Sexe").SelectedIndex = 1;
            // The city field takes a postcode, which the server lists as the user's city.
            login.FindByName<Entry>("Ville").Text = "75001";
            // A tap runs on the main thread, so what the connection brings waits for its end.
            lock (HeadlessPlatform.MainThread)
                ((StackLayout)login.Content).Children.OfType<Button>().Single().SendClicked();
        }

        /// <summary>A chat server that reads the login, sends these replies and closes the connection.</summary>
        static string ClosingServer(params JObject[] replies)
        {
            // Port 0 lets the system pick a free port; the bound one is read back from Urls once
            // started.
            var server = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            server.UseWebSockets();
            server.Map("/proxy", async context =>
            {
                var socket = await context.WebSockets.AcceptWebSocketAsync();
                // Reads one frame, the app's login request, and ignores what it says.
                await socket.ReceiveAsync(new byte[4096], default);
                foreach (var reply in replies)
                    await socket.SendAsync(Encoding.UTF8.GetBytes(reply.ToString()), WebSocketMessageType.Text, true, default);
                // Closing its output ends the connection from the server's side, which the app
                // must handle as a lost connection.
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, default);
            });
            server.StartAsync().Wait();
            return "ws://" + new Uri(server.Urls.First()).Authority + "/proxy";
        }

        static Message Received(string text)
        {
            // Searches the handled list rather than ViewModel.Messages, so a message counts only
            // once the added handler has run; LastOrDefault takes the newest with that text.
            Message message = null;
            TestPhone.Until(() =>
            {
                lock (handled)
                    return (message = handled.LastOrDefault(m => m.Text == text)) != null;
            });
            return message;
        }

        /// <summary>Another user, on a websocket of his own.</summary>
        class Peer : IDisposable
        {
            readonly ClientWebSocket socket = new ClientWebSocket();

            public Peer(string nick, string profil = "")
            {
                // The nick doubles as the session, which the server matches when a profile picture
                // is uploaded.
                socket.ConnectAsync(new Uri(Settings.ChatServer + "?session=" + nick), default).Wait();
                Send(new JObject { ["action"] = "login", ["user"] = nick, ["age"] = "40", ["sex"] = "Homme", ["city"] = "69001", ["session"] = nick, ["profil"] = profil });
                // Blocks until the server's login reply, so the peer is already online when the
                // constructor returns.
                Read("login");
            }

            public void Send(JObject message) =>
                socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString()), WebSocketMessageType.Text, true, default).Wait();

            public void Say(string text) => Send(new JObject { ["action"] = "message", ["to"] = "#general", ["message"] = text });

            public JObject Users()
            {
                Send(new JObject { ["action"] = "list_users" });
                return (JObject)Read("list_users")["result"];
            }

            /// <summary>
            /// Skips frames for other actions, such as chat messages sent on to this peer, until
            /// one with the wanted action comes; each single receive is parsed as one whole JSON
            /// frame.
            /// </summary>
            public JObject Read(string action)
            {
                var buffer = new byte[65536];
                while (true)
                {
                    var result = socket.ReceiveAsync(buffer, default).Result;
                    var message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if ((string)message["action"] == action)
                        return message;
                }
            }

            public void Dispose() => socket.Dispose();
        }

        [Fact]
        public void LogInSavesTheFormAndConnects()
        {
            LogIn();

            Assert.IsType<PageChat>(shell.CurrentPage);
            Assert.Equal("alice", Settings.Pseudo);
            Assert.Equal(1, Settings.Sexe);
            using (var bob = new Peer("m_bob"))
            {
                // App.myid is the uniqid the server returned at login, which keys its user list.
                var alice = bob.Users()[App.myid];
                // The app prefixes the typed nick with "m_", so "alice" is listed as "m_alice".
                Assert.Equal("m_alice", (string)alice["user"]);
                Assert.Equal("Femme", (string)alice["sex"]);
                Assert.Equal("75001", (string)alice["city"]);
            }
            Assert.Equal("m_alice", App.me.Nick);
        }

        [Fact]
        public void SendByButtonAndByCompletedEntry()
        {
            LogIn();
            SendEntry.Text = "bonjour";
            ((StackLayout)SendEntry.Parent).Children.OfType<Button>().Single().SendClicked();
            // The server sends each message to every online user, its sender included, and the
            // sender's copy is not incoming.
            Assert.False(Received("bonjour").IsIncoming);
            Assert.Equal("", SendEntry.Text);

            SendEntry.Text = "ça va ?";
            // SendCompleted is the keyboard's return key; it sends just as the button does.
            SendEntry.SendCompleted();
            Assert.False(Received("ça va ?").IsIncoming);
        }

        [Fact]
        public void ReceiveShowsTheSenderAndWhatIsAddressedToMe()
        {
            using (var bob = new Peer("m_bob"))
            {
                // Bob is online before alice logs in, so the user list her app gets names him and
                // his message's sender can be filled in.
                LogIn();
                // A message that starts with her nick is addressed to her, so ToMe is true; the
                // other is not.
                bob.Say("m_alice salut");
                bob.Say("salut tout le monde");

                var toMe = Received("m_alice salut");
                Assert.True(toMe.IsIncoming);
                Assert.True(toMe.ToMe);
                Assert.Equal("m_bob", toMe.FromNick);
                Assert.False(Received("salut tout le monde").ToMe);

                var list = Chat.FindByName<ListView>("MessagesListView");
                // TemplatedItems holds the cells in the list's order, so the message's index in
                // Messages finds its cell.
                var cell = (IncomingViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[ViewModel.Messages.IndexOf(toMe)];
                var labels = ((StackLayout)((Grid)cell.View).Children.Last()).Children.Cast<Label>().ToArray();
                // The sender's labels read "m_bob ( 40 ans - 69001 ) " from the age and city bob
                // logged in with.
                Assert.Equal(new[] { "m_bob", "( ", "40", " ans - ", "69001", " ) " }, labels.Select(l => l.Text));
                // Blue is the colour ASVConverter gives "Homme".
                Assert.Equal(Color.Blue, labels[0].TextColor);
                // The flag covers every message added since the class started, not only this
                // test's.
                Assert.True(addedOnMainThread);
            }
        }

        [Fact]
        public void OnlyTheLastFiftyMessagesAreKept()
        {
            using (var bob = new Peer("m_bob"))
            {
                LogIn();
                // Messages n0 to n54 are five over the limit, so n0 to n4 drop and n5 becomes the
                // oldest kept.
                for (int i = 0; i < 55; i++)
                    bob.Say("n" + i);
                // Waits for the last one so all 55 have arrived before counting.
                Received("n54");
                TestPhone.Until(() => ViewModel.Messages.Count == 50);
                Assert.Equal("n5", ViewModel.Messages[0].Text);
            }
        }

        [Fact]
        public void SenderListedAfterHisMessageIsFilledIn()
        {
            // Carol joins after alice logged in, so the list alice's app has does not name her and
            // the message's sender stays null.
            LogIn();
            using (var carol = new Peer("m_carol"))
            {
                carol.Say("coucou");
                var message = Received("coucou");
                Assert.Null(message.ObjAsv);
                // What the app's next list request brings in.
                MessagingCenter.Send<WebsocketClient, JToken>(new WebsocketClient(), "list_users", carol.Users());
                // MessagingCenter delivers synchronously, so the sender is filled in by the time
                // Send returns.
                Assert.Equal("m_carol", message.ObjAsv.Nick);
            }
        }

        [Fact]
        public void SelectingAnIncomingMessageStartsAReply()
        {
            using (var bob = new Peer("m_bob"))
            {
                LogIn();
                bob.Say("qui est là ?");
                var list = Chat.FindByName<ListView>("MessagesListView");
                list.SelectedItem = Received("qui est là ?");
                // Selecting another user's message puts his nick and " > " in the entry, and the
                // list's selection is cleared.
                Assert.Equal("m_bob > ", SendEntry.Text);
                Assert.Null(list.SelectedItem);
            }
        }

        [Fact]
        public void LogOutDisconnectsEmptiesAndAllowsLoggingInAgain()
        {
            using (var bob = new Peer("m_bob"))
            {
                LogIn();
                // Kept to check that the server drops it and that the next login gets a new one.
                var id = App.myid;
                bob.Say("avant");
                Received("avant");

                ((IShellController)shell).OnFlyoutItemSelected(shell.Items.Last());

                Assert.IsType<LoginPage>(shell.CurrentPage);
                // The server drops a user when his connection closes, so this waits until bob no
                // longer sees alice's id.
                TestPhone.Until(() => !bob.Users().ContainsKey(id));
                // Logging out also empties the chat and puts the page back into loading.
                Assert.Empty(ViewModel.Messages);
                Assert.True(ViewModel.IsLoading);
                LogIn();
                Assert.NotEqual(id, App.myid);
            }
        }

        [Fact]
        public void AFailedConnectionLeadsBackToLogInAndAllowsTryingAgain()
        {
            LogOut();
            var chatServer = Settings.ChatServer;
            // Nothing is served at /nowhere, so the websocket connection fails.
            Settings.ChatServer = "ws://" + TestPhone.Server + "/nowhere";
            try
            {
                SubmitLogIn();
                // A failed connection brings the shell back to its first item, the login page.
                TestPhone.Until(() => shell.CurrentItem == shell.Items[0]);
            }
            finally
            {
                Settings.ChatServer = chatServer;
            }
            LogIn();
        }

        [Fact]
        public void AListWithoutMeStopsNoMessageAndAClosedConnectionLeadsBackToLogIn()
        {
            LogOut();
            var chatServer = Settings.ChatServer;
            // Replies in this order: alice's login, a user list without her, and one message from
            // bob, after which the connection closes.
            Settings.ChatServer = ClosingServer(
                new JObject { ["action"] = "login", ["result"] = "ok", ["mynick"] = "m_alice", ["uniqid"] = "a1" },
                new JObject { ["action"] = "list_users", ["result"] = new JObject() },
                new JObject { ["action"] = "message", ["from"] = "m_bob", ["to"] = "#general", ["message"] = "toujours là", ["uniqids"] = "b2", ["me"] = false });
            try
            {
                SubmitLogIn();
                // The message arrives even though the list does not name alice.
                Received("toujours là");
                // After the server closes the connection, the shell must be back on login and no
                // longer connected.
                TestPhone.Until(() => shell.CurrentItem == shell.Items[0] && !shell.IsConnected());
            }
            finally
            {
                Settings.ChatServer = chatServer;
            }
            LogIn();
        }
    }
}
