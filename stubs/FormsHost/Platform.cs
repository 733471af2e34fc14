// The stand-in platform: what Forms.Init and the platform renderers provide on a phone
// (Device.PlatformServices, Device.Info, the ticker, system resources), here on the host's UI loop.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    class HostPlatformServices : IPlatformServices
    {
        readonly Host host;
        static readonly HttpClient http = new HttpClient();

        public HostPlatformServices(Host host)
        {
            this.host = host;
        }

        public bool IsInvokeRequired => !host.Loop.IsUiThread;

        // The app is built for Android phones (Sunmi inner printer, Bluetooth printers).
        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// The theme is fixed at Light here, while on an Android phone it follows the system's
        /// night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => host.Loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker(host);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            var text = new StringBuilder();
            foreach (var b in hash)
                text.Append(b.ToString("x2"));
            return text.ToString();
        }

        /// <summary>
        /// Android's named font sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage(HostSettings.Folder("IsolatedStorage"));

        /// <summary>
        /// The URI is only written to the host's output; on a phone, Device.OpenUri hands it to the
        /// system, which opens it in a browser or another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => host.Write("[browser] open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => host.Loop.PostTick(() =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => host.Quit();

        /// <summary>
        /// No renderer measures the views on the text screen: a view asks for the size it requests,
        /// text for about one line of its length.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // No native view measures anything here, unlike a phone, where the renderer measures
            // the real view. A label "Total" with no size requests (both -1) gets width 5 × 8 = 40
            // and height 20, and the width is cut to the width constraint when that is finite.
            double width = view.WidthRequest >= 0 ? view.WidthRequest : 0;
            double height = view.HeightRequest >= 0 ? view.HeightRequest : 0;
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text;
            if (text != null)
            {
                width = Math.Max(width, text.Length * 8);
                height = Math.Max(height, 20);
            }
            if (!double.IsInfinity(widthConstraint) && widthConstraint >= 0)
                width = Math.Min(width, widthConstraint);
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>
    /// The animation ticker: ticks every 16 ms on the UI loop while animations run.
    /// </summary>
    class HostTicker : Ticker
    {
        readonly Host host;
        Timer timer;

        public HostTicker(Host host)
        {
            this.host = host;
        }

        protected override void EnableTimer()
        {
            timer?.Dispose();
            timer = new Timer(_ => host.Loop.PostTick(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    /// <summary>
    /// A phone-sized screen (360 x 640) at scale 1.
    /// </summary>
    class HostDeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(360, 640);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 1;
    }

    /// <summary>
    /// The platform's system resources (Device.Styles): the text styles as plain Label styles.
    /// </summary>
    class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        static Style LabelStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    /// <summary>
    /// Application storage (Application.Properties and the like) in a folder under the data folder.
    /// </summary>
    class HostStorage : IIsolatedStorageFile
    {
        readonly string root;

        public HostStorage(string root)
        {
            this.root = root;
        }

        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
