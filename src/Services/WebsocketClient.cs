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
        private bool _isConnected = false;
        private ClientWebSocket client = new ClientWebSocket();
        private CancellationTokenSource cts = new CancellationTokenSource();
        private string BufferRecv = "";

        public WebsocketClient()
        {

        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public void Disconnect()
        {
            if (_isConnected)
            {
                client.Dispose();
                client = new ClientWebSocket();
                // The token is cancelled after the socket is replaced. The old loops hold the old
                // source's token, so they stop only through cancellation or a failed call on the
                // disposed socket.
                cts.Cancel();
                _isConnected = false;
                cts = new CancellationTokenSource();
                BufferRecv = "";
                App.me = null;
                App.myid = "";
                App.mynick = "";
            }
        }

        public bool SearchUser()
        {
            dynamic first = new JObject();
            first.action = "count_users";
            dynamic data = new JObject();
            data.action = "list_users";

            // The requests are sent only while the shell reports a live connection, so polling
            // before login sends nothing.
            if (((AppShell)Xamarin.Forms.Application.Current.MainPage).IsConnected())
            {
                SendMessageAsync(first.ToString());
                SendMessageAsync(data.ToString());
            }
            return true;
        }

        public void ConnectChat()
        {
            // The polling loop never ends by itself. The token passed to StartNew is only checked
            // before the task starts, so Disconnect does not stop a loop that is already running.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    SearchUser();
                    // The online count and list are refreshed every 25 seconds.
                    Thread.Sleep(25000);
                }
            }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            Task.Factory.StartNew(async () =>
            {
                await client.ConnectAsync(new Uri(Settings.ChatServer + "?session=" + Settings.Session), cts.Token);
                dynamic first = new JObject();
                first.action = "login";
                // The server expects the nick with an "m_" prefix and the sex as "Homme" or
                // "Femme", chosen from Settings.Sexe (0 gives "Homme").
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

                // The login is sent before any read begins. Its reply sets _isConnected, which
                // gates every other send.
                SendMessageAsync(first.ToString());
                while (true)
                {
                    Console.WriteLine("Start Read ... ");
                    await ReadMessage();
                    Console.WriteLine("End Read ... ");
                }

            }, cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        public bool UpdatePhoto(string uri)
        {
            if (_isConnected)
            {
             
                dynamic m = new JObject();
                m.action = "upload";
                m.session = Settings.Session;
                m.profil = uri;
                // The new photo is saved locally before the server confirms it. SearchUser then
                // fetches the list so App.me picks up the new profile.
                Settings.Profil = uri;
                string req = m.ToString();

                SendMessageAsync(req);
                SearchUser();

                return true;
            }
            return false;
        }

        public bool SendMessage(Message message)
        {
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


        private async Task ReadMessage()
        {
            var message = new ArraySegment<byte>(new byte[4096]);
            WebSocketReceiveResult result;
            do
            {
                result = await client.ReceiveAsync(message, cts.Token);
                if (result.MessageType != WebSocketMessageType.Text)
                    break;

                // Only the first result.Count bytes of the 4096-byte segment belong to this frame;
                // the rest still holds bytes from earlier reads. Skip(message.Offset) is zero here
                // because the segment wraps a fresh array at offset 0.
                var messageBytes = message.Skip(message.Offset).Take(result.Count).ToArray();
                string tmpString = Encoding.UTF8.GetString(messageBytes);
                // A JSON message can span several frames, so fragments pile up in BufferRecv until
                // the text parses. A failed parse leaves the buffer as is, and the next frame is
                // appended to it.
                BufferRecv += tmpString;
                Console.WriteLine("Received: {0}", tmpString);

                try
                {
                    dynamic c = JObject.Parse(BufferRecv);
                    Console.WriteLine("=========> Received NEW ACTION : {0}", c["action"]);

                    // The first successful login reply sets the connected flag and asks for the
                    // count and list right away, rather than waiting for the 25-second poll.
                    if (c["action"].ToString() == "login" && c["result"].ToString() == "ok")
                    {
                        _isConnected = true;
                        Xamarin.Forms.MessagingCenter.Send<Xamarin.Forms.Application, string>(Xamarin.Forms.Application.Current, "msg.ui", "connected");
                        App.mynick = c["mynick"].ToString();
                        App.myid = c["uniqid"].ToString();
                        dynamic first = new JObject();
                        first.action = "count_users";
                        dynamic data = new JObject();
                        data.action = "list_users";
                        if (((AppShell)Xamarin.Forms.Application.Current.MainPage).IsConnected())
                        {
                            SendMessageAsync(first.ToString());
                            SendMessageAsync(data.ToString());
                        }
                    }
                    //user
                    if (c["action"].ToString() == "list_users")
                    {

                        App.me = new Models.User();
                        // The user's own entry is looked up by the uniqid received at login. If
                        // the list arrives before login, or lacks that id, this throws, the outer
                        // catch swallows it, and the list is not forwarded.
                        App.me.Nick = c["result"][App.myid]["user"].ToString();
                        App.me.Age = c["result"][App.myid]["age"].ToString();
                        App.me.Gender = c["result"][App.myid]["sex"].ToString();
                        App.me.City = c["result"][App.myid]["city"].ToString();
                        // The profile field is optional. A missing photo must not stop the user
                        // list from being sent on.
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
                        Message o = new Message();
                        // The server marks the user's own echoed messages with "me" set to True.
                        // These are shown as outgoing and keep the recipient nick.
                        if (c["me"].ToString() == "True")
                        {
                            o = new Message { Text = c["message"].ToString(), IsIncoming = false, MessageDateTime = DateTime.Now, FromNick = c["from"].ToString(), ToNick = c["to"].ToString(), UniqIds = c["uniqids"].ToString(), ObjAsv = null };
                        }
                        else
                        {
                            o = new Message { Text = c["message"].ToString(), IsIncoming = true, MessageDateTime = DateTime.Now, FromNick = c["from"].ToString(), UniqIds = c["uniqids"].ToString(), ObjAsv = null };
                            // A message counts as addressed to the user only when its trimmed text
                            // starts with the user's nick. The length check keeps Substring from
                            // throwing on text shorter than the nick; for example, nick "bob"
                            // matches "bob hi" but not "bo".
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

                    // The buffer is cleared only after a parse and dispatch that throw nothing. If
                    // a handler throws on a parsed message, that text stays in the buffer and is
                    // prepended to the next frame.
                    BufferRecv = "";
                }
                catch (Exception ex)
                {
                   
                }

            } while (!result.EndOfMessage);
        }

        /// <summary>
        /// This is async void, so callers cannot await it and send failures cannot be caught by the
        /// caller. Several calls in a row may overlap on the same socket.
        /// </summary>
        private async void SendMessageAsync(string message)
        {
            var encoded = Encoding.UTF8.GetBytes(message);
            var buffer = new ArraySegment<Byte>(encoded);
            await client.SendAsync(buffer, WebSocketMessageType.Text, true, cts.Token);
        }

    }
}
