// Stand-in for the phone's Xamarin.Forms platform (Android, iOS or GTK, none served here): a
// headless one. It gives Xamarin.Forms its platform services (Android as the runtime platform,
// main-thread work run at once under one lock, real timers, fixed named sizes) and, in place of
// a renderer, creates the page of the Shell's current item when that item changes, which the
// real Xamarin.Forms then sends its Appearing. Nothing is drawn.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class HeadlessPlatform
    {
        /// <summary>The main thread: what runs on it holds this lock, so it runs one piece at a time.</summary>
        public static readonly object MainThread = new object();

        /// <summary>What the phone's platform does before the app is created.</summary>
        public static void Init()
        {
            Device.PlatformServices = new Services();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        /// <summary>What the phone does when it launches the app: start it and show its main page.</summary>
        public static void Launch(Application app)
        {
            lock (MainThread)
            {
                app.SendStart();
                if (app.MainPage is Shell shell)
                {
                    shell.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName == nameof(Shell.CurrentItem))
                            Show(shell);
                    };
                    Show(shell);
                }
            }
        }

        static void Show(Shell shell)
        {
            var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
            if (content == null)
                return;
            var page = ((IShellContentController)content).GetOrCreateContent();
            Console.WriteLine("Page shown: " + page.GetType().Name);
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class TimerTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer() =>
                timer = new Timer(_ => SendSignals(), null, 0, 16);

            protected override void DisableTimer() => timer?.Dispose();
        }

        /// <summary>The app's own storage, where Xamarin.Forms caches downloaded images.</summary>
        class Store : IIsolatedStorageFile
        {
            readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForAssembly();

            public Task CreateDirectoryAsync(string path)
            {
                store.CreateDirectory(path);
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(store.OpenFile(path, mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
        }

        class Services : IPlatformServices
        {
            static readonly HttpClient http = new HttpClient();

            public bool IsInvokeRequired => !Monitor.IsEntered(MainThread);
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                lock (MainThread)
                    action();
            }
            public Ticker CreateTicker() => new TimerTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) =>
                Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: case NamedSize.Caption: return 12;
                    case NamedSize.Medium: case NamedSize.Body: case NamedSize.Subtitle: return 16;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
                new SizeRequest(Size.Zero);
        }
    }
}
