// The phone's stand-in for what Xamarin.Forms' platform code (Forms.Init on Android) gives Forms: the one main
// thread with its queue, timers and the animation ticker on it, named and native sizes, the system resources.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviFen.Phone
{
    /// <summary>
    /// The phone's main thread: runs posted work one item at a time, in order; awaits made on it come back to it.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(Action Work, bool Tick)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        int pending;
        long lastWork = Environment.TickCount64;

        /// <summary>Called on the thread after each piece of work (not after timer ticks).</summary>
        public Action AfterWork;

        /// <summary>Called with what a piece of work threw (a phone would crash).</summary>
        public Action<Exception> Crashed;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>True when nothing but ticks ran or waited for the given time.</summary>
        public bool IsIdle(int quietMilliseconds) =>
            Volatile.Read(ref pending) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= quietMilliseconds;

        public void Post(Action work, bool tick = false)
        {
            if (!tick)
            {
                Interlocked.Increment(ref pending);
            }
            try
            {
                queue.Add((work, tick));
            }
            catch (InvalidOperationException)
            {
                // The phone is off: the work is dropped.
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        public void Invoke(Action work) => Invoke<object>(() => { work(); return null; });

        /// <summary>
        /// Runs the work on the main thread and waits for it; what it throws is thrown here. A tick (a look at
        /// the screen, say) does not count as the app's work.
        /// </summary>
        public T Invoke<T>(Func<T> work, bool tick = false)
        {
            if (IsCurrent)
            {
                return work();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, tick);
            return done.Task.GetAwaiter().GetResult();
        }

        public void Stop()
        {
            queue.CompleteAdding();
            if (!IsCurrent)
            {
                thread.Join(2000);
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (work, tick) in queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                    if (!tick)
                    {
                        AfterWork?.Invoke();
                    }
                }
                catch (Exception e)
                {
                    Crashed?.Invoke(e);
                }
                finally
                {
                    if (!tick)
                    {
                        Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                        Interlocked.Decrement(ref pending);
                    }
                }
            }
        }
    }

    /// <summary>Device.PlatformServices on the phone.</summary>
    public class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;

        public PlatformServices(UiThread ui)
        {
            this.ui = ui;
        }

        public bool IsInvokeRequired => !ui.IsCurrent;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Called when the app asks to quit.</summary>
        public Action Quit;

        public void BeginInvokeOnMainThread(Action action) => ui.Post(action);

        public Ticker CreateTicker() => new PhoneTicker(ui);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }
        }

        // Android's sizes, in device-independent units.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 18;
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

        // Nothing is drawn, so no image is fetched.
        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromResult<System.IO.Stream>(null);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => PhoneBridge.Show(uri.ToString());

        public void QuitApplication() => Quit?.Invoke();

        /// <summary>Android's Handler.PostDelayed: the callback runs on the main thread, again while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }, true), null, interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>No native views: text takes half its font size a character, one line high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
            double fontSize = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? (view as Entry)?.FontSize ?? (view as Editor)?.FontSize ?? 14;
            if (text == null)
            {
                var size = new Size(view is Switch ? 52 : 40, view is Switch ? 32 : 40);
                return new SizeRequest(size, size);
            }
            double width = text.Length * fontSize * 0.5;
            double lines = 1;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, lines * fontSize * 1.2), new Size(fontSize, fontSize * 1.2));
        }
    }

    /// <summary>The animation clock: signals every 16 ms on the main thread while animations run.</summary>
    class PhoneTicker : Ticker
    {
        readonly UiThread ui;
        readonly Timer timer;
        int queued;

        public PhoneTicker(UiThread ui)
        {
            this.ui = ui;
            timer = new Timer(_ => Signal());
        }

        void Signal()
        {
            if (Interlocked.Exchange(ref queued, 1) == 0)
            {
                ui.Post(() =>
                {
                    queued = 0;
                    SendSignals(-1);
                }, true);
            }
        }

        protected override void EnableTimer() => timer.Change(0, 16);

        protected override void DisableTimer() => timer.Change(Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>Android's system styles are not drawn here: an empty set.</summary>
    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
