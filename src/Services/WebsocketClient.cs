/*
 * Keeps one WebSocket connection to the chat server and turns its JSON traffic into app state and
 * MessagingCenter messages. ConnectChat opens the socket, sends a login request and loops over
 * ReadMessage, while a second task asks for the user list every 25 seconds. Every outgoing request
 * goes through SendMessageAsync, which lets one send run at a time. The socket, the cancellation
 * source and the receive buffer are shared by these paths and replaced by Disconnect, while login
 * replies and user lists fill the App identity fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.WebSockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Mimichat.Services
{
    class WebsocketClient
    {
        /// <summary>
        /// Set only when the server answers a login with result ok, not when the socket opens, so
        /// SendMessage and UpdatePhoto refuse to send until login completes.
        /// </summary>
        private bool _isConnected = false;
        private ClientWebSocket client = new ClientWebSocket();
        /// <summary>
        /// One source per connection; its token is shared by connect, receive and send, and
        /// Disconnect cancels and replaces it.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Holds received text until it forms one complete JSON object; as a field it outlives a
        /// single ReadMessage call, so an object spread over several WebSocket messages is still
        /// joined.
        /// </summary>
        private string BufferRecv = "";
        /// <summary>
        /// One permit, so at most one SendAsync runs on the socket at a time.
        /// </summary>
        private SemaphoreSlim sending = new SemaphoreSlim(1, 1);

        public WebsocketClient()
        {

        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public void Disconnect()
        {
            // State None means the socket was never connected, so a fresh client is left alone and
            // the App identity is not cleared.
            if (client.State != WebSocketState.None)
            {
                // The token is cancelled before the socket is disposed and replaced, so the old
                // loops, which hold the old source's token, end through cancellation.
                cts.Cancel();
                client.Dispose();
                // The read loop in ConnectChat tests this field, so once it holds a new socket in
                // state None that loop ends.
                client = new ClientWebSocket();
                _isConnected = false;
                cts = new CancellationTokenSource();
                BufferRecv = "";
                App.me = null;
                App.myid = "";
                App.mynick = "";
            }
        }

        /// <summary>
        /// Replies to both requests come back through ReadMessage. Sends only when the shell
        /// reports a connection, and returns true either way.
        /// </summary>
        public bool SearchUser()
        {
            dynamic first = new JObject();
            first.action = "count_users";
            dynamic data = new JObject();
            data.action = "list_users";

            if (((AppShell)Xamarin.Forms.Application.Current.MainPage).IsConnected())
            {
                SendMessageAsync(first.ToString());
                SendMessageAsync(data.ToString());
            }
            return true;
        }

        public void ConnectChat()
        {
            // The polling loop runs until Disconnect cancels this connection's token.
            var token = cts.Token;
            Task.Factory.StartNew(() =>
            {
                // Thread.Sleep does not watch the token, so after a Disconnect the loop may sleep
                // up to 25 seconds more before it exits.
                while (!token.IsCancellationRequested)
                {
                    SearchUser();
                    Thread.Sleep(25000);
                }
            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await client.ConnectAsync(new Uri(Settings.ChatServer + "?session=" + Settings.Session), cts.Token);
                }
                catch (WebSocketException)
                {
                    // No connection: back to the login page, which resets the socket for another try.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Shell.Current.GoToAsync("//login"));
                    return;
                }
                dynamic first = new JObject();
                first.action = "login";
                // The nick is sent with an m_ prefix; Sexe 0 is sent as Homme and any other value
                // as Femme.
                first["user"] = "m_" + Settings.Pseudo;
                first["age"] = Settings.Age;
                if (Settings.Sexe == 0) first["sex"] = "Homme";
                else first["sex"] = "Femme";
                first["renew"] = "1";
                first["city"] = Settings.Ville;
                first["version"] = "n6";
                first["session"] = Settings.Session;
                first["online"] = true;
                first["profil"] = Settings.Profil;

                // Not awaited; the login reply handled in ReadMessage is what marks the client
                // connected.
                SendMessageAsync(first.ToString());
                try
                {
                    while (client.State == WebSocketState.Open)
                    {
                        Console.WriteLine("Start Read ... ");
                        await ReadMessage();
                        Console.WriteLine("End Read ... ");
                    }
                }
                catch (WebSocketException)
                {
                }
                // The server closed or dropped the connection: back to the login page, which
                // disconnects. A logout cancels the token and ends the reads itself.
                if (!token.IsCancellationRequested)
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Shell.Current.GoToAsync("//login"));

            }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public bool UpdatePhoto(string uri)
        {
            // The new photo is saved locally before the server confirms it, and logged out it is
            // sent at the next login. SearchUser then fetches the list so App.me picks up the new
            // profile.
            Settings.Profil = uri;
            if (_isConnected)
            {
             
                dynamic m = new JObject();
                m.action = "upload";
                m.session = Settings.Session;
                m.profil = uri;
                string req = m.ToString();

                SendMessageAsync(req);
                SearchUser();

                return true;
            }
            return false;
        }

        public bool SendMessage(Message message)
        {
            // Returns false without sending until login has succeeded.
            if (_isConnected)
            {
                dynamic m = new JObject();
                m.action = "message";
                m.to = message.ToNick;
                m.message = message.Text;
                string req = m.ToString();

                SendMessageAsync(req);

                return true;
            }
            return false;
        }


        /// <summary>
        /// Reads one WebSocket message in 4096-byte frames and, after each frame, tries to parse
        /// all buffered text as one JSON object. A parse of partial text throws into the catch
        /// below and leaves BufferRecv as it is, so the next frame extends it: a 6000-byte message
        /// arrives as 4096 and 1904 bytes, the first parse fails and the second succeeds.
        /// </summary>
        private async Task ReadMessage()
        {
            var message = new ArraySegment<byte>(new byte[4096]);
            var decoder = Encoding.UTF8.GetDecoder();
            WebSocketReceiveResult result;
            do
            {
                result = await client.ReceiveAsync(message, cts.Token);
                // A Close or Binary frame ends the read without touching the buffer.
                if (result.MessageType != WebSocketMessageType.Text)
                    break;

                // The segment's offset is 0, so this takes the first Count bytes of the array.
                var messageBytes = message.Skip(message.Offset).Take(result.Count).ToArray();
                // The decoder keeps a character cut at the end of a frame for the next frame.
                var chars = new char[messageBytes.Length];
                // UTF-8 never yields more chars than bytes, so an array the size of the byte count
                // is large enough.
                string tmpString = new string(chars, 0, decoder.GetChars(messageBytes, 0, messageBytes.Length, chars, 0));
                BufferRecv += tmpString;
                Console.WriteLine("Received: {0}", tmpString);

                try
                {
                    dynamic c = JObject.Parse(BufferRecv);
                    // Parsed text leaves the buffer, even if a handler below throws.
                    BufferRecv = "";
                    Console.WriteLine("=========> Received NEW ACTION : {0}", c["action"]);

                    // Each action has its own test, and an exception in any handler, such as from
                    // a missing field, lands in the empty catch below, dropping the rest of that
                    // object.
                    if (c["action"].ToString() == "login" && c["result"].ToString() == "ok")
                    {
                        _isConnected = true;
                        // Listeners of msg.ui hear connected before mynick and myid are stored.
                        Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, string>(Xamarin.Forms.Application.Current, "msg.ui", "connected");
                        App.mynick = c["mynick"].ToString();
                        App.myid = c["uniqid"].ToString();
                        dynamic first = new JObject();
                        first.action = "count_users";
                        dynamic data = new JObject();
                        data.action = "list_users";
                        // The same two requests as SearchUser, sent at once so the first user list
                        // does not wait for the 25-second poll.
                        if (((AppShell)Xamarin.Forms.Application.Current.MainPage).IsConnected())
                        {
                            SendMessageAsync(first.ToString());
                            SendMessageAsync(data.ToString());
                        }
                    }
                    //user
                    if (c["action"].ToString() == "list_users")
                    {

                        // result maps user ids to entries; App.me is rebuilt from the entry under
                        // App.myid, and without that entry the lookup throws before the list is
                        // published.
                        App.me = new Models.User();
                        App.me.Nick = c["result"][App.myid]["user"].ToString();
                        App.me.Age = c["result"][App.myid]["age"].ToString();
                        App.me.Gender = c["result"][App.myid]["sex"].ToString();
                        App.me.City = c["result"][App.myid]["city"].ToString();
                        // An entry without profil makes ToString on null throw; this catch leaves
                        // Profil unset and the list is still published.
                        try
                        {
                            App.me.Profil = c["result"][App.myid]["profil"].ToString();
                        }
                        catch(Exception ex)
                        {

                        }
                        Xamarin.Forms.MessagingCenter.Send<WebsocketClient, JToken>(this, c["action"].ToString(), c["result"]);
                    }
                    // message 
                    if (c["action"].ToString() == "message")
                    {
                        Message o;
                        // A JSON true prints as True, so me true makes an outgoing message with
                        // its recipient set.
                        if (c["me"].ToString() == "True")
                        {
                            o = new Message { Text = c["message"].ToString(), IsIncoming = false, MessageDateTime = DateTime.Now, FromNick = c["from"].ToString(), ToNick = c["to"].ToString(), UniqIds = c["uniqids"].ToString(), ObjAsv = null };
                        }
                        else
                        {
                            o = new Message { Text = c["message"].ToString(), IsIncoming = true, MessageDateTime = DateTime.Now, FromNick = c["from"].ToString(), UniqIds = c["uniqids"].ToString(), ObjAsv = null };
                            // Incoming text whose trimmed form starts with the own nick, by
                            // case-sensitive compare, is flagged ToMe; the length check keeps
                            // Substring in range. With mynick bob, "  bob hi" trims to "bob hi",
                            // whose first three chars are bob.
                            if (App.mynick.Length <= c["message"].ToString().Trim().Length)
                            {
                                if (c["message"].ToString().Trim().Substring(0, App.mynick.Length) == App.mynick)
                                {
                                    o.ToMe = true;
                                }
                            }
                        }
                        Xamarin.Forms.MessagingCenter.Send<WebsocketClient, Message>(this, c["action"].ToString(), o);
                    }
                }
                catch (Exception ex)
                {
                   
                }

            } while (!result.EndOfMessage);
        }

        /// <summary>
        /// This is async void, so callers cannot await it. A socket takes one send at a time, so
        /// sends wait for each other; a send on a connection the server dropped is lost, as the
        /// read loop ends on the same drop.
        /// </summary>
        private async void SendMessageAsync(string message)
        {
            var encoded = Encoding.UTF8.GetBytes(message);
            var buffer = new ArraySegment<Byte>(encoded);
            // The permit is taken after encoding and released in finally, so a send that throws
            // does not block later sends.
            await sending.WaitAsync();
            try
            {
                // Each request goes out as one complete text message.
                await client.SendAsync(buffer, WebSocketMessageType.Text, true, cts.Token);
            }
            catch (WebSocketException)
            {
            }
            finally
            {
                sending.Release();
            }
        }

    }
}
