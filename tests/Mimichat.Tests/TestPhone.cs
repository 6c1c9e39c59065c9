using System;
using System.IO;
using Phone;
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

        public static AppShell Start()
        {
            var app = new App();
            HeadlessPlatform.Launch(app);
            return (AppShell)app.MainPage;
        }
    }
}
