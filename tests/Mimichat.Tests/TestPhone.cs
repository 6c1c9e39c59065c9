using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Phone;
using Server;
using Xunit;

// The app and Xamarin.Forms keep static state (Application.Current, MessagingCenter, settings).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mimichat.Tests
{
    /// <summary>Starts the app as the start program does, on the headless platform.</summary>
    static class TestPhone
    {
        static TestPhone()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "mimichat-tests-" + Guid.NewGuid()));
            HeadlessPlatform.Init();
        }

        /// <summary>The chat and media server stand-in, on a free loopback port (host:port).</summary>
        public static readonly string Server = StartServer();

        static string StartServer()
        {
            var server = ChatServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            server.StartAsync().Wait();
            return new Uri(server.Urls.First()).Authority;
        }

        public static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                Thread.Sleep(20);
            }
        }

        public static AppShell Start(string server = null)
        {
            if (server != null)
                Phone.Program.UseServer(server);
            var app = new App();
            HeadlessPlatform.Launch(app);
            return (AppShell)app.MainPage;
        }
    }
}
