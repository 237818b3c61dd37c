/*
 * Gives Xamarin.Forms a platform so views can be built in plain unit tests. Actions run at once on
 * the calling thread, the ticker never runs, and sizes, colors and sizing results are fixed
 * values. Services that need a real platform throw NotSupportedException. EnsureSet installs an
 * instance only when no platform services are set yet.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JALTETOR.Tests.Controls
{
    /// <summary>
    /// The least Xamarin.Forms needs to build views outside a platform: everything runs inline.
    /// </summary>
    internal class TestPlatformServices : IPlatformServices
    {
        /// <summary>
        /// Test classes can run in parallel, so the check and the set must not interleave and
        /// install two instances.
        /// </summary>
        private static readonly object Lock = new object();

        public static void EnsureSet()
        {
            lock (Lock)
            {
                try
                {
                    // The getter is read only to learn whether services are already set; an
                    // InvalidOperationException from it is taken to mean none are, and only then
                    // is this class installed.
                    _ = Device.PlatformServices;
                }
                catch (InvalidOperationException)
                {
                    Device.PlatformServices = new TestPlatformServices();
                }
            }
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
        public string RuntimePlatform => "Test";
        /// <summary>
        /// Runs the action at once on the caller's thread, so code posted to the main thread
        /// finishes before the call returns.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => new NoTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        /// <summary>
        /// Both hashes use string.GetHashCode, whose value is only consistent within one process
        /// run.
        /// </summary>
        public string GetHash(string input) => input.GetHashCode().ToString();
        public string GetMD5Hash(string input) => GetHash(input);
        /// <summary>
        /// Every named font size is reported as 14.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        /// <summary>
        /// A ticker whose timer never starts, so nothing driven by it advances with time.
        /// </summary>
        private class NoTicker : Ticker
        {
            protected override void DisableTimer() { }
            protected override void EnableTimer() { }
        }
    }
}
