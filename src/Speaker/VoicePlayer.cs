/*
 * Base for speech engines that play a buffered wave stream through WASAPI and raise events when a
 * voice starts and stops. StartPlayback opens an output on the requested or default device,
 * applies the volume and starts playing. It then blocks until the PlaybackStopped handler disposes
 * the output and signals completion. idleSignal is cleared when a voice starts and set when it
 * stops, and IsIdle and Stop read it.
 */
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Speaker.Enums;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Speaker
{
    internal abstract class VoicePlayer : ISpeechEngine
    {
        public event EventHandler<VoiceType> VoiceChanged;
        public event EventHandler<VoiceType> VoiceStopped;

        public abstract void Speak(SpeechItem item);

        public bool IsIdle()
        {
            return idleSignal.IsSet;
        }

        /// <summary>
        /// Starts set, is reset by OnVoiceChanged and is set again by OnVoiceStopped.
        /// </summary>
        internal readonly ManualResetEventSlim idleSignal;
        /// <summary>
        /// Released by OnPlaybackStopped to wake the thread waiting in StartPlayback.
        /// </summary>
        protected readonly AutoResetEvent playbackCompleted = new AutoResetEvent(initialState: false);
        protected VoiceType currentVoiceType;
        protected WasapiOut audioOutput;

        public VoicePlayer() : base()
        {
            idleSignal = new ManualResetEventSlim(initialState: true);
        }

        protected virtual void OnVoiceChanged(VoiceType voiceType)
        {
            VoiceChanged?.Invoke(this, voiceType);
            // Idle is cleared after the handlers run, so a VoiceChanged handler still sees IsIdle
            // as true.
            idleSignal.Reset();
        }

        protected virtual void OnVoiceStopped(VoiceType voiceType)
        {
            // Idle is set before the event, so VoiceStopped handlers already see IsIdle as true.
            idleSignal.Set();
            VoiceStopped?.Invoke(this, voiceType);
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // The output is unhooked, disposed and cleared, so the next StartPlayback builds a new
            // one.
            audioOutput.PlaybackStopped -= OnPlaybackStopped;
            audioOutput.Dispose();
            audioOutput = null;
            OnVoiceStopped(currentVoiceType);
            playbackCompleted.Set();
        }

        protected void StartPlayback(BufferedWaveProvider buffer, VoiceType voiceType, Guid? deviceId, float volume = 1.0f)
        {
            // With no ID, or with no matching active device, the default output device is used.
            if (!deviceId.HasValue)
            {
                audioOutput = new WasapiOut();
            }
            else
            {
                var device = FindDevice(deviceId);
                if (device == null)
                {
                    audioOutput = new WasapiOut();
                }
                else
                {
                    audioOutput = new WasapiOut(device, AudioClientShareMode.Shared, useEventSync: true, 200);
                }
            }
            audioOutput.PlaybackStopped += OnPlaybackStopped;
            var sampleProvider = buffer.ToSampleProvider();
            var volumeProvider = new NAudio.Wave.SampleProviders.VolumeSampleProvider(sampleProvider);
            volumeProvider.Volume = volume;
            audioOutput.Init(volumeProvider);
            // Clears any leftover completion signal so the wait below lasts for this playback
            // only.
            playbackCompleted.Reset();
            audioOutput.Play();
            OnVoiceChanged(voiceType);
            // Blocks the caller until playback ends or is stopped.
            playbackCompleted.WaitOne();
        }

        private MMDevice FindDevice(Guid? deviceId)
        {
            // Guid.Empty is treated the same as no device.
            if (!deviceId.HasValue || deviceId == Guid.Empty)
            {
                return null;
            }
            using var enumerator = new MMDeviceEnumerator();
            using (var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).GetEnumerator())
            {
                while (devices.MoveNext())
                {
                    var device = devices.Current;
                    // Matches when the endpoint ID contains the GUID's lowercase hyphenated text;
                    // devices that do not match are disposed.
                    if (device.ID.Contains(deviceId.ToString()))
                    {
                        return device;
                    }
                    device.Dispose();
                }
            }
            return null;
        }

        public abstract System.Threading.Tasks.Task<List<VoiceProfile2>> GetVoicesAsync();

        public virtual void Stop()
        {
            if (idleSignal.IsSet)
            {
                return;
            }
            audioOutput?.Stop();
            // Checked again because stopping the output may have set idle already.
            if (idleSignal.IsSet)
            {
                return;
            }
            idleSignal.Wait();
        }
    }
}
