// Stand-in for the Xamarin.Forms platform head (Xamarin.Forms.Platform.WPF's Forms.Init and its platform services):
// what Xamarin.Forms needs from a platform, without a screen: a main thread that runs posted work in order, timers
// that tick on it, an animation ticker, device info and the system resources of Application.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace HeadlessHost
{
    /// <summary>
    /// The main (UI) thread: runs posted actions one after another, with a SynchronizationContext
    /// so that awaits in UI code come back to it, and knows when the UI is idle.
    /// </summary>
    public sealed class MainThread : SynchronizationContext
    {
        private static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(500);
        private readonly BlockingCollection<(Action Action, bool Internal)> _queue = new BlockingCollection<(Action, bool)>();
        private readonly Thread _thread;
        private readonly object _idleLock = new object();
        private int _running;
        private int _openOperations;
        private long _lastWorkTicks;

        public MainThread()
        {
            _thread = new Thread(Loop) { Name = "Forms main thread", IsBackground = true };
            _thread.Start();
        }

        /// <summary>Raised (on the main thread) when an action posted by the app has run.</summary>
        public event Action Worked;

        /// <summary>Receives exceptions that escape a posted action; the loop goes on.</summary>
        public event Action<Exception> Faulted;

        /// <summary>True while the app waits for the user (a dialog or a path is asked): it counts as idle.</summary>
        public Func<bool> IsWaitingForUser { get; set; } = () => false;

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public void BeginInvoke(Action action) => Enqueue(action, false);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state), false);

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        // Async void methods (event handlers, commands, OnAppearing) report here while they run.
        public override void OperationStarted() => Interlocked.Increment(ref _openOperations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref _openOperations);
            Pulse();
        }

        /// <summary>Runs the function on the main thread and waits for it (host work: not counted as the app's).</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent) return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception exception) { done.SetException(exception); }
            }, true);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Waits until nothing is queued or running, no async void method of the app is still open (or it
        /// waits for the user) and the app has posted no work for the settle time (background work such as a
        /// device search comes back within it); false when that did not happen within the timeout. Work that goes on
        /// steadily (live images redrawn each frame) counts as settled once it has lasted a few settle times.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            var steady = DateTime.UtcNow + 4 * Settle;
            lock (_idleLock)
            {
                while (!IsIdle || DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastWorkTicks)) < Settle && DateTime.UtcNow < steady)
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return false;
                    Monitor.Wait(_idleLock, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
            }
            return true;
        }

        private bool IsIdle => _queue.Count == 0 && Volatile.Read(ref _running) == 0
                               && (Volatile.Read(ref _openOperations) <= 0 || IsWaitingForUser());

        private void Enqueue(Action action, bool isInternal)
        {
            if (!_queue.IsAddingCompleted) _queue.Add((action, isInternal));
        }

        private void Pulse()
        {
            lock (_idleLock) Monitor.PulseAll(_idleLock);
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (action, isInternal) in _queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _running, 1);
                try
                {
                    action();
                    if (!isInternal)
                    {
                        Interlocked.Exchange(ref _lastWorkTicks, DateTime.UtcNow.Ticks);
                        Worked?.Invoke();
                    }
                }
                catch (Exception exception)
                {
                    Faulted?.Invoke(exception);
                }
                finally
                {
                    Interlocked.Exchange(ref _running, 0);
                    Pulse();
                }
            }
        }
    }

    /// <summary>
    /// Device.PlatformServices for the headless head. RuntimePlatform is WPF's, as the head it stands in for.
    /// </summary>
    public class HeadlessPlatformServices : IPlatformServices
    {
        private readonly MainThread _mainThread;
        private readonly Action<Uri> _openUri;
        private readonly Action _quit;
        private readonly ConcurrentDictionary<Timer, bool> _timers = new ConcurrentDictionary<Timer, bool>();

        public HeadlessPlatformServices(MainThread mainThread, Action<Uri> openUri, Action quit)
        {
            _mainThread = mainThread;
            _openUri = openUri;
            _quit = quit;
        }

        public bool IsInvokeRequired => !_mainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.WPF;

        public void BeginInvokeOnMainThread(Action action) => _mainThread.BeginInvoke(action);

        public Ticker CreateTicker() => new HeadlessTicker(_mainThread);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using var md5 = MD5.Create();
            return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        // The sizes of the WPF platform's named font sizes.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 14;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 46;
                case NamedSize.Subtitle: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (!uri.IsFile) throw new NotSupportedException($"The headless host only reads files, not {uri}");
            return Task.FromResult<Stream>(File.OpenRead(uri.LocalPath));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The headless host has no isolated storage");

        public void OpenUriAction(Uri uri) => _openUri(uri);

        /// <summary>Calls back on the main thread after each interval for as long as the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _mainThread.BeginInvoke(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else if (_timers.TryRemove(timer, out var _)) timer.Dispose();
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // Kept here while it runs, so that it is not collected.
            _timers.TryAdd(timer, true);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => _quit();

        // Nothing is drawn: a view with text asks for a rough text box, others for nothing.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? string.Empty;
            return new SizeRequest(new Size(text.Length * 7, text.Length > 0 ? 16 : 0));
        }
    }

    /// <summary>The animation ticker: signals on the main thread about 60 times a second while animations run.</summary>
    public class HeadlessTicker : Ticker
    {
        private readonly MainThread _mainThread;
        private Timer _timer;

        public HeadlessTicker(MainThread mainThread)
        {
            _mainThread = mainThread;
        }

        protected override void EnableTimer() =>
            _timer = new Timer(_ => _mainThread.BeginInvoke(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>A fixed full-HD desktop screen.</summary>
    public class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1920, 1080);
        public override Size ScaledScreenSize => PixelScreenSize;
        public override double ScalingFactor => 1;
    }

    /// <summary>Application's system resources: the Device.Styles keys as label styles.</summary>
    public class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) =>
                resources.Add(key, new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } });
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 20);
            Add(Device.Styles.BodyStyleKey, 14);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 14);
            Add(Device.Styles.ListItemDetailTextStyleKey, 12);
            return resources;
        }
    }

    /// <summary>Application.Properties, kept for the run.</summary>
    public class HeadlessDeserializer : IDeserializer
    {
        private IDictionary<string, object> _properties = new Dictionary<string, object>();

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
            Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(_properties));

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            _properties = new Dictionary<string, object>(properties);
            return Task.CompletedTask;
        }
    }

    public static class HeadlessPlatform
    {
        /// <summary>What Forms.Init does on a real head: platform services, idiom, device info, dependencies.</summary>
        public static void Init(MainThread mainThread, Action<Uri> openUri, Action quit)
        {
            Device.PlatformServices = new HeadlessPlatformServices(mainThread, openUri, quit);
            Device.SetIdiom(TargetIdiom.Desktop);
            Device.Info = new HeadlessDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            DependencyService.Register<IDeserializer, HeadlessDeserializer>();
        }
    }
}
