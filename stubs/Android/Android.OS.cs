// Stand-in for the Android platform: Android.OS (Bundle, Build, Vibrator, StatFs, Environment, the main Looper).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    /// <summary>Saved state handed to OnCreate.</summary>
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) { _values[key] = value; }

        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value as string : null;
    }

    public enum BuildVersionCodes
    {
        JellyBeanMr2 = 18,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level of the stand-in phone; the phone may set it.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>The vibrator service: records every vibration it was asked for (in milliseconds).</summary>
    public class Vibrator : Java.Lang.Object
    {
        readonly List<long> _vibrations = new List<long>();

        public bool HasVibrator { get; set; } = true;

        public IReadOnlyList<long> Vibrations => _vibrations;

        public event EventHandler<long> Vibrated;

        public void Vibrate(long milliseconds)
        {
            _vibrations.Add(milliseconds);
            Vibrated?.Invoke(this, milliseconds);
        }

        internal void Clear()
        {
            _vibrations.Clear();
            HasVibrator = true;
        }

        public void Vibrate(VibrationEffect vibe)
        {
            Vibrate(vibe.Timing);
        }
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;

        VibrationEffect(long timing, int amplitude)
        {
            Timing = timing;
            Amplitude = amplitude;
        }

        public long Timing { get; }

        public int Amplitude { get; }

        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds, amplitude);
    }

    /// <summary>Free space of the file system that holds a path.</summary>
    public class StatFs : Java.Lang.Object
    {
        const long Block = 4096;
        readonly long _available;

        public StatFs(string path)
        {
            var root = System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path));
            _available = new System.IO.DriveInfo(root).AvailableFreeSpace;
        }

        public long AvailableBlocksLong => _available / Block;

        public long BlockSizeLong => Block;

        public int AvailableBlocks => (int)Math.Min(int.MaxValue, AvailableBlocksLong);

        public int BlockSize => (int)Block;
    }

    /// <summary>The phone's shared storage: public folders live under the external storage folder of the phone's data folder.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Android.Runtime.DeviceHost.DataDirectory, "storage"));

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(ExternalStorageDirectory.Path, type));
        }
    }

    /// <summary>
    /// The main thread's message loop. The phone prepares it on its main thread (<see cref="PrepareMainLooper"/>) and
    /// pumps it (<see cref="RunPending"/>, <see cref="WaitForWork"/>, <see cref="RunUntilIdle"/>); everything posted to the
    /// UI thread (Device.BeginInvokeOnMainThread, timers, View.PostDelayed, await continuations) runs there, one at a time.
    /// </summary>
    public sealed class Looper
    {
        readonly object _lock = new object();
        readonly List<Message> _messages = new List<Message>();
        long _sequence;

        Looper() { }

        public static Looper MainLooper { get; } = new Looper();

        /// <summary>The thread that runs the loop (the one that prepared it).</summary>
        public Thread Thread { get; private set; }

        public SynchronizationContext SynchronizationContext { get; private set; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        /// <summary>Makes the calling thread the main thread: it runs the loop and awaits on it resume on it.</summary>
        public static void PrepareMainLooper()
        {
            var looper = MainLooper;
            looper.Thread = System.Threading.Thread.CurrentThread;
            looper.SynchronizationContext = new LooperSynchronizationContext(looper);
            SynchronizationContext.SetSynchronizationContext(looper.SynchronizationContext);
        }

        public void Post(Action action) => PostDelayed(action, 0);

        public void PostDelayed(Action action, long delayMillis)
        {
            lock (_lock)
            {
                _messages.Add(new Message(DateTime.UtcNow.AddMilliseconds(Math.Max(0, delayMillis)), _sequence++, action));
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Drops every waiting message.</summary>
        internal void Clear()
        {
            lock (_lock)
                _messages.Clear();
        }

        /// <summary>Messages waiting, due or not.</summary>
        public int PendingCount
        {
            get { lock (_lock) return _messages.Count; }
        }

        /// <summary>When the next message is due, or null when none waits.</summary>
        public DateTime? NextDue
        {
            get
            {
                lock (_lock)
                {
                    DateTime? next = null;
                    foreach (var m in _messages)
                        if (next == null || m.Due < next)
                            next = m.Due;
                    return next;
                }
            }
        }

        Message TakeDue()
        {
            lock (_lock)
            {
                var now = DateTime.UtcNow;
                int best = -1;
                for (int i = 0; i < _messages.Count; i++)
                {
                    var m = _messages[i];
                    if (m.Due <= now && (best < 0 || m.Due < _messages[best].Due || (m.Due == _messages[best].Due && m.Sequence < _messages[best].Sequence)))
                        best = i;
                }
                if (best < 0)
                    return null;
                var due = _messages[best];
                _messages.RemoveAt(best);
                return due;
            }
        }

        /// <summary>Runs every message that is due, including those they post that are due at once; returns how many ran.</summary>
        public int RunPending()
        {
            if (!IsCurrentThread)
                throw new InvalidOperationException("The main looper runs only on the thread that prepared it.");
            int count = 0;
            Message message;
            while ((message = TakeDue()) != null)
            {
                message.Action();
                count++;
            }
            return count;
        }

        /// <summary>Blocks until a message is due or the timeout passes; true when one is due.</summary>
        public bool WaitForWork(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (_lock)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    DateTime? next = null;
                    foreach (var m in _messages)
                        if (next == null || m.Due < next)
                            next = m.Due;
                    if (next != null && next <= now)
                        return true;
                    if (now >= end)
                        return false;
                    var wait = end - now;
                    if (next != null && next - now < wait)
                        wait = next.Value - now;
                    Monitor.Wait(_lock, wait < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : wait);
                }
            }
        }

        /// <summary>
        /// Pumps until nothing has become due for <paramref name="quiet"/> (work still running off the main thread may
        /// post later), or until <paramref name="max"/> has passed; true when it went quiet.
        /// </summary>
        public bool RunUntilIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (true)
            {
                RunPending();
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                if (!WaitForWork(quiet < left ? quiet : left))
                    return DateTime.UtcNow < end;
            }
        }

        /// <summary>Runs the loop until the token is cancelled.</summary>
        public void Loop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                RunPending();
                WaitForWork(TimeSpan.FromMilliseconds(50));
            }
        }

        sealed class Message
        {
            public Message(DateTime due, long sequence, Action action)
            {
                Due = due;
                Sequence = sequence;
                Action = action;
            }

            public DateTime Due { get; }
            public long Sequence { get; }
            public Action Action { get; }
        }
    }

    /// <summary>The main thread's SynchronizationContext: continuations are posted to the main looper.</summary>
    public sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        /// <summary>Once the looper is prepared for the next run, what a closed run still posts is dropped, as its process would be gone.</summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            if (_looper.SynchronizationContext == this)
                _looper.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                System.Exception error = null;
                _looper.Post(() =>
                {
                    try { d(state); }
                    catch (System.Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
                if (error != null)
                    throw error;
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
