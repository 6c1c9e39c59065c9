// Stand-in for the chat server and the media server, which can't be had here. It serves on the
// address it is started with:
// - a websocket at /proxy, JSON text frames, one object each: login, count_users, list_users,
//   message (sent on to every connected user) and upload (a new profile picture); a closed
//   connection leaves the list of those online;
// - POST /v2/upload.php keeps the multipart "file" under a new name, GET /v2/images/{name} serves it.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;

namespace Server
{
    public static class ChatServer
    {
        class Client
        {
            public WebSocket Socket;
            public string Id;
            public string Session;
            public JsonObject User;
        }

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var online = new ConcurrentDictionary<string, Client>();
            var images = Directory.CreateTempSubdirectory("mimichat-images-").FullName;
            app.UseWebSockets();

            app.Map("/proxy", async context =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                var client = new Client { Socket = await context.WebSockets.AcceptWebSocketAsync() };
                try
                {
                    string text;
                    while ((text = await Receive(client.Socket)) != null)
                        await Handle(client, JsonNode.Parse(text).AsObject(), online);
                }
                catch (WebSocketException)
                {
                }
                finally
                {
                    if (client.Id != null)
                        online.TryRemove(client.Id, out _);
                }
            });

            app.MapPost("/v2/upload.php", async (HttpRequest request) =>
            {
                var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
                if (file == null)
                    return Results.Json(new { result = "error", message = "no file" });
                var name = Guid.NewGuid().ToString("N") + Path.GetExtension(file.FileName);
                using (var stream = File.Create(Path.Combine(images, name)))
                    await file.CopyToAsync(stream);
                return Results.Json(new { result = "ok", name });
            });

            app.MapGet("/v2/images/{name}", (string name) =>
            {
                var path = Path.Combine(images, Path.GetFileName(name));
                if (!File.Exists(path))
                    return Results.NotFound();
                new FileExtensionContentTypeProvider().TryGetContentType(path, out var type);
                return Results.File(path, type ?? "application/octet-stream");
            });
            return app;
        }

        static async Task<string> Receive(WebSocket socket)
        {
            var buffer = new byte[4096];
            var text = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                text.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return Encoding.UTF8.GetString(text.ToArray());
        }

        static Task Send(Client client, JsonObject message) =>
            client.Socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);

        static async Task Handle(Client client, JsonObject request, ConcurrentDictionary<string, Client> online)
        {
            var action = (string)request["action"];
            if (action == "login")
            {
                client.Id = Guid.NewGuid().ToString("N");
                client.Session = (string)request["session"];
                client.User = new JsonObject
                {
                    ["user"] = (string)request["user"],
                    ["age"] = (string)request["age"],
                    ["sex"] = (string)request["sex"],
                    ["city"] = (string)request["city"],
                    ["profil"] = (string)request["profil"] ?? "",
                };
                online[client.Id] = client;
                await Send(client, new JsonObject { ["action"] = "login", ["result"] = "ok", ["mynick"] = (string)client.User["user"], ["uniqid"] = client.Id });
                return;
            }
            if (client.Id == null)
                return;
            switch (action)
            {
                case "count_users":
                    await Send(client, new JsonObject { ["action"] = action, ["result"] = online.Count });
                    break;
                case "list_users":
                    var list = new JsonObject();
                    foreach (var user in online.Values)
                        list[user.Id] = user.User.DeepClone();
                    await Send(client, new JsonObject { ["action"] = action, ["result"] = list });
                    break;
                case "message":
                    foreach (var other in online.Values)
                    {
                        try
                        {
                            await Send(other, new JsonObject
                            {
                                ["action"] = action,
                                ["from"] = (string)client.User["user"],
                                ["to"] = (string)request["to"],
                                ["message"] = (string)request["message"],
                                ["uniqids"] = client.Id,
                                ["me"] = other == client,
                            });
                        }
                        catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException)
                        {
                        }
                    }
                    break;
                case "upload":
                    foreach (var user in online.Values.Where(user => user.Session == (string)request["session"]))
                        user.User["profil"] = (string)request["profil"];
                    break;
            }
        }
    }
}
