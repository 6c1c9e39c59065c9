// Starts the chat and media server stand-in (ChatServer.cs) on the address given with --urls.
Server.ChatServer.Build(args).Run();
