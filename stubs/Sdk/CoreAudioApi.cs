// Stand-in for NAudio.CoreAudioApi (WASAPI, Windows-only). MMDeviceEnumerator holds this machine's device list
// (one render and one capture device to start with) that a host may change with AddDevice, RemoveDevice and
// SetDeviceState; the registered IMMNotificationClient is called as Windows would. WasapiOut plays in real time on
// its own thread and, when SPEAKER_AUDIO_DIR names a folder, writes what it played there as a WAV file.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);
        void OnDeviceAdded(string pwstrDeviceId);
        void OnDeviceRemoved(string deviceId);
        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);
        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        All = 15
    }

    public enum Role
    {
        Console
    }

    public enum AudioClientShareMode
    {
        Shared
    }

    public struct PropertyKey
    {
    }

    public class MMDevice : IDisposable
    {
        internal MMDevice(string friendlyName, DataFlow dataFlow)
        {
            ID = (dataFlow == DataFlow.Render ? "{0.0.0.00000000}.{" : "{0.0.1.00000000}.{") + Guid.NewGuid() + "}";
            FriendlyName = friendlyName;
            DataFlow = dataFlow;
        }

        public string ID { get; }
        public string FriendlyName { get; }
        public DataFlow DataFlow { get; }
        public DeviceState State { get; internal set; } = DeviceState.Active;

        public void Dispose()
        {
        }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        private static readonly object Sync = new object();
        private static readonly List<MMDevice> Present = new List<MMDevice>
        {
            new MMDevice("Speakers", DataFlow.Render),
            new MMDevice("Microphone", DataFlow.Capture)
        };
        private static readonly Dictionary<string, MMDevice> Known = Present.ToDictionary(d => d.ID);
        private static readonly List<IMMNotificationClient> Clients = new List<IMMNotificationClient>();

        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            lock (Sync)
            {
                return Present.Where(d => d.DataFlow == dataFlow && (d.State & stateMask) != 0).ToList();
            }
        }

        /// <summary>Any device this machine has had, removed ones included.</summary>
        public MMDevice GetDevice(string id)
        {
            lock (Sync)
            {
                // An unknown id throws ArgumentException here, where NAudio surfaces the Windows
                // failure as a COMException.
                return Known.TryGetValue(id, out var device) ? device : throw new ArgumentException("No such device: " + id);
            }
        }

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            lock (Sync)
            {
                Clients.Add(client);
            }
            return 0;
        }

        public void Dispose()
        {
        }

        internal static MMDevice DefaultRender()
        {
            lock (Sync)
            {
                return Present.FirstOrDefault(d => d.DataFlow == DataFlow.Render && d.State == DeviceState.Active);
            }
        }

        /// <summary>Host: plugs in a device.</summary>
        public static MMDevice AddDevice(string friendlyName, DataFlow dataFlow)
        {
            var device = new MMDevice(friendlyName, dataFlow);
            lock (Sync)
            {
                Present.Add(device);
                Known[device.ID] = device;
            }
            // Clients are called synchronously on the thread that changed the device, outside the
            // lock, rather than on a thread Windows supplies.
            Notify(client => client.OnDeviceAdded(device.ID));
            return device;
        }

        /// <summary>Host: removes a device.</summary>
        public static void RemoveDevice(string id)
        {
            lock (Sync)
            {
                Present.RemoveAll(d => d.ID == id);
            }
            Notify(client => client.OnDeviceRemoved(id));
        }

        /// <summary>Host: changes a device's state (disabled, unplugged, active again).</summary>
        public static void SetDeviceState(string id, DeviceState state)
        {
            lock (Sync)
            {
                Known[id].State = state;
            }
            Notify(client => client.OnDeviceStateChanged(id, state));
        }

        private static void Notify(Action<IMMNotificationClient> call)
        {
            IMMNotificationClient[] clients;
            lock (Sync)
            {
                clients = Clients.ToArray();
            }
            foreach (var client in clients)
            {
                call(client);
            }
        }
    }

    public class WasapiOut : IDisposable
    {
        private static int fileCount;
        private readonly MMDevice device;
        private readonly ManualResetEventSlim stopSignal = new ManualResetEventSlim(false);
        private IWaveProvider source;
        private Thread thread;

        /// <summary>
        /// The default here is the first active render device, or null when there is none; playback
        /// still runs then but writes no file. NAudio asks Windows for the default endpoint and
        /// throws when none exists.
        /// </summary>
        public WasapiOut() : this(MMDeviceEnumerator.DefaultRender(), AudioClientShareMode.Shared, true, 200)
        {
        }

        /// <summary>
        /// The share mode, event sync and latency are ignored; only the device is kept.
        /// </summary>
        public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
            this.device = device;
        }

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(ISampleProvider sampleProvider)
        {
            source = new SampleToWaveProvider16(sampleProvider);
        }

        public void Play()
        {
            stopSignal.Reset();
            thread = new Thread(Playback) { IsBackground = true, Name = "WasapiOut" };
            thread.Start();
        }

        public void Stop()
        {
            stopSignal.Set();
            var playing = thread;
            if (playing != null && playing != Thread.CurrentThread)
            {
                playing.Join();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Reads the source as fast as a device would play it, until it runs dry or Stop is called.</summary>
        private void Playback()
        {
            Exception error = null;
            WaveFileWriter writer = null;
            try
            {
                var folder = Environment.GetEnvironmentVariable("SPEAKER_AUDIO_DIR");
                if (!string.IsNullOrEmpty(folder) && device != null)
                {
                    var name = string.Concat(device.FriendlyName.Split(Path.GetInvalidFileNameChars()));
                    var file = $"{name}-{DateTime.Now:yyyyMMdd-HHmmss}-{Interlocked.Increment(ref fileCount)}.wav";
                    writer = new WaveFileWriter(Path.Combine(folder, file), source.WaveFormat);
                }
                var bytesPerSecond = (double)source.WaveFormat.AverageBytesPerSecond;
                var buffer = new byte[source.WaveFormat.AverageBytesPerSecond / 10 / source.WaveFormat.BlockAlign * source.WaveFormat.BlockAlign];
                var clock = Stopwatch.StartNew();
                long played = 0;
                int read;
                while (!stopSignal.IsSet && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    writer?.Write(buffer, 0, read);
                    played += read;
                    var ahead = TimeSpan.FromSeconds(played / bytesPerSecond) - clock.Elapsed;
                    if (ahead > TimeSpan.Zero)
                    {
                        stopSignal.Wait(ahead);
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }
            finally
            {
                writer?.Dispose();
            }
            // This is raised on the playback thread itself, whereas NAudio's WasapiOut posts it to
            // the synchronization context captured when it was created.
            PlaybackStopped?.Invoke(this, new StoppedEventArgs(error));
        }
    }
}
