// The start: does what the phone does when the app is launched, then runs until standard input
// closes or the user presses Enter. Given the address (host:port) of the chat and media servers,
// it first points the app's settings at them.
using System;
using Mimichat;

namespace Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HeadlessPlatform.Init();
            if (args.Length > 0)
                UseServer(args[0]);
            HeadlessPlatform.Launch(new App());
            Console.ReadLine();
        }

        public static void UseServer(string address)
        {
            Settings.ChatServer = "ws://" + address + "/proxy";
            Settings.UploadUrl = "http://" + address + "/v2/upload.php";
            Settings.ImagesUrl = "http://" + address + "/v2/images/";
        }
    }
}
