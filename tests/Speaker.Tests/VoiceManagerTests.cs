/*
 * Runs VoiceManager with the SAPI5 engine end to end. A Speaking wrapper records each manager
 * event as a name and item pair in a channel, collects state changes, and sets SPEAKER_AUDIO_DIR
 * to a new temporary folder, where the tests read back the WAV files that were written. Tests
 * speak, pause, resume, mark and stop items, then assert the exact order of completed, started and
 * stopped events and check the length and loudness of the files. AudioDeviceMonitor is checked
 * against devices that MMDeviceEnumerator adds, disables and removes, and its events are raised
 * during those calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Speaker.Enums;

/// <summary>A VoiceManager whose events are recorded in order and whose device writes to a fresh folder.</summary>
public sealed class Speaking : IAsyncDisposable
{
    /// <summary>
    /// Every manager event is written here, so Next reads them in exactly the order the manager
    /// raised them.
    /// </summary>
    private readonly Channel<(string Name, SpeechItem Item)> raised = Channel.CreateUnbounded<(string, SpeechItem)>();

    public VoiceManager Manager { get; } = new VoiceManager();
    public string Folder { get; } = Directory.CreateTempSubdirectory("speaker-").FullName;
    public List<State> States { get; } = new List<State>();

    public Speaking()
    {
        // This runs after the property initializers, so Manager already exists when the variable
        // is set; the files that Played finds in Folder show the variable is read later. The
        // variable applies to the whole process, so each new Speaking redirects output for every
        // manager.
        Environment.SetEnvironmentVariable("SPEAKER_AUDIO_DIR", Folder);
        Manager.Completed += (s, item) => raised.Writer.TryWrite(("completed", item));
        Manager.Started += (s, item) => raised.Writer.TryWrite(("started", item));
        Manager.Stopped += (s, item) => raised.Writer.TryWrite(("stopped", item));
        Manager.Paused += (s, item) => raised.Writer.TryWrite(("paused", item));
        Manager.Resumed += (s, item) => raised.Writer.TryWrite(("resumed", item));
        Manager.StateChanged += (s, state) => { lock (States) States.Add(state); };
    }

    /// <summary>The next event, which must be the one named.</summary>
    public async Task<SpeechItem> Next(string name, int seconds = 20)
    {
        // Waits up to the given seconds (20 by default), then fails if the event's name differs;
        // the item returned is the object the manager passed.
        var next = await raised.Reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(seconds));
        Assert.Equal(name, next.Name);
        return next.Item;
    }

    /// <summary>
    /// Only checks what is already queued and does not wait, so it shows nothing has been raised up
    /// to this moment.
    /// </summary>
    public bool NothingRaised => !raised.Reader.TryPeek(out _);

    /// <summary>Waits until the manager is in the state (it is set just after Stopped is raised).</summary>
    public async Task Becomes(State state)
    {
        // Polls up to 100 times with 50 ms pauses, about five seconds, then asserts, so a timeout
        // reports the last state seen.
        for (int i = 0; i < 100 && Manager.GetState() != state; i++)
        {
            await Task.Delay(50);
        }
        Assert.Equal(state, Manager.GetState());
    }

    /// <summary>The WAV files the device wrote: name, seconds of audio and loudest sample.</summary>
    public List<(string Name, double Seconds, float Peak)> Played()
    {
        // Files are sorted by full path. For each file, every sample is read as a float through
        // ToSampleProvider and the largest absolute value is kept, so a 16-bit file gives a peak
        // between 0 and 1, and a silent one gives 0.
        return Directory.GetFiles(Folder, "*.wav").OrderBy(f => f).Select(file =>
        {
            using var reader = new WaveFileReader(file);
            var samples = reader.ToSampleProvider();
            var buffer = new float[4096];
            float peak = 0;
            int read;
            while ((read = samples.Read(buffer, 0, buffer.Length)) > 0)
                peak = Math.Max(peak, buffer.Take(read).Max(Math.Abs));
            return (Path.GetFileName(file), reader.TotalTime.TotalSeconds, peak);
        }).ToList();
    }

    public async ValueTask DisposeAsync()
    {
        await Manager.EnumerateVoicesAsync();
        // The folder is deleted together with all the files in it.
        Directory.Delete(Folder, true);
    }
}

[Collection("services")]
public class VoiceManagerTests
{
    private const string English = "English (America)";

    private static async Task<Speaking> WithSapi()
    {
        var speaking = new Speaking();
        // Every test starts from a manager with SAPI5 already running; a false here fails the test
        // before it begins.
        Assert.True(await speaking.Manager.StartVoiceAsync(VoiceType.SAPI5));
        return speaking;
    }

    [Fact]
    public async Task SapiSpeaksAQueuedItemOntoTheDevice()
    {
        await using var speaking = await WithSapi();
        var manager = speaking.Manager;
        Assert.Equal(new[] { VoiceType.SAPI5 }, manager.Voices);
        Assert.Contains(English, manager.GetVoiceProfileNames());
        // Starting an engine that is already running throws UnknownVoiceException, and selecting
        // it again returns false.
        await Assert.ThrowsAsync<UnknownVoiceException>(() => manager.StartVoiceAsync(VoiceType.SAPI5));
        Assert.False(await manager.SelectVoiceAsync(VoiceType.SAPI5));

        // The voice name is matched without regard to case, and the text is trimmed before it is
        // queued.
        manager.Speak("  hello there, how are you today?  ", "english (america)");
        // Completed comes before Started, so the item is ready before playback begins; Started and
        // Stopped carry that same object.
        var queued = await speaking.Next("completed");
        Assert.Equal("hello there, how are you today?", queued.Text);
        Assert.Same(queued, await speaking.Next("started"));
        Assert.Same(queued, await speaking.Next("stopped"));
        await speaking.Becomes(State.Waiting);
        // One item causes exactly two state changes: Speaking, then Waiting.
        Assert.Equal(new[] { State.Speaking, State.Waiting }, speaking.States);

        // The default device writes one file whose name starts with its label. More than a second
        // of audio and a peak above 0.1 show real speech rather than silence.
        var played = Assert.Single(speaking.Played());
        Assert.StartsWith("Speakers-", played.Name);
        Assert.True(played.Seconds > 1 && played.Peak > 0.1, $"{played.Seconds} s, peak {played.Peak}");
        Assert.Contains("<voice name=", queued.Ssml);
        // The item records the format it was played in: 44100 Hz, 16-bit, two channels.
        Assert.Equal(new WaveFormat(44100, 16, 2), queued.AudioFormat);
    }

    [Fact]
    public async Task SpeakChecksTheVoiceDropsEmptyTextAndTakesARandomVoice()
    {
        await using var speaking = await WithSapi();
        var manager = speaking.Manager;
        // An unknown voice throws at once, while whitespace-only text is dropped without any
        // event.
        Assert.Throws<VoiceException>(() => manager.Speak("hello", "no such voice"));
        manager.Speak("   ", English);
        Assert.True(speaking.NothingRaised);

        // "random" picks a voice, and the item shows the SAPI5 provider with IsCached set.
        manager.Speak("hi", "random");
        var item = await speaking.Next("completed");
        Assert.Equal(VoiceType.SAPI5, item.Provider);
        Assert.True(item.IsCached);
        await speaking.Next("started");
        await speaking.Next("stopped");

        // The rate is random, 1 once in five: over many settings a rate given as the volume shows.
        var settings = Enumerable.Range(0, 50).Select(_ => manager.CreateSettings()).ToList();
        // Volume is always 1, rate stays within -2..2 and pitch within -10..10; explicit arguments
        // are used as given.
        Assert.All(settings, s => Assert.Equal(1d, s.Volume));
        Assert.All(settings, s => Assert.InRange(s.Rate, -2, 2));
        Assert.All(settings, s => Assert.InRange(s.Pitch, -10, 10));
        Assert.Contains(settings, s => s.Rate != 1d);
        var given = manager.CreateSettings(2d, 5d);
        Assert.Equal((2d, 5d), (given.Rate, given.Pitch));
    }

    [Fact]
    public async Task SapiSpeedFollowsTheRateAndTheChosenVoiceSpeaks()
    {
        // SpeaksFasterAtAHigherRate is given a starter for SAPI5 and the English voice. Each item
        // it returns must name that voice in its SSML, with the text's & escaped as &amp;.
        var items = await CloudEngineTests.SpeaksFasterAtAHigherRate(m => m.StartVoiceAsync(VoiceType.SAPI5), English);
        Assert.All(items, item => Assert.Contains("<voice name=\"English (America)\">salt &amp; pepper", item.Ssml));
    }

    [Fact]
    public async Task SpeaksOnTheChosenDeviceOfTheMonitor()
    {
        // The added device is removed in finally, so later tests don't see it among the render
        // devices.
        var headset = MMDeviceEnumerator.AddDevice("USB Headset", DataFlow.Render);
        try
        {
            await using var speaking = await WithSapi();
            var device = new AudioDeviceMonitor().RenderDevices.Single(d => d.Label == "USB Headset");
            // The first item names the headset by its Identifier. The second gives a new Guid, and
            // the expected file names show it falls back to Speakers.
            speaking.Manager.Speak("one", English, guid: device.Identifier);
            speaking.Manager.Speak("two", English, guid: Guid.NewGuid());
            // Both items complete before either one starts playing.
            for (int i = 0; i < 2; i++)
            {
                await speaking.Next("completed");
            }
            Assert.Equal("one", (await speaking.Next("started")).Text);
            await speaking.Next("stopped");
            Assert.Equal("two", (await speaking.Next("started")).Text);
            await speaking.Next("stopped");
            // <device>-<date>-<time>-<n>.wav, n counting the files in the order they were played
            var devices = speaking.Played().Select(p => Path.GetFileNameWithoutExtension(p.Name).Split('-'))
                .OrderBy(parts => int.Parse(parts[3])).Select(parts => parts[0]);
            Assert.Equal(new[] { "USB Headset", "Speakers" }, devices);
        }
        finally
        {
            MMDeviceEnumerator.RemoveDevice(headset.ID);
        }
    }

    [Fact]
    public async Task PauseHoldsTheQueueAndMarkedItemsAreSkipped()
    {
        await using var speaking = await WithSapi();
        var manager = speaking.Manager;
        // While paused, items are still prepared and raise completed, but none starts.
        manager.Pause();
        await speaking.Next("paused");
        Assert.Equal(State.Paused, manager.GetState());

        foreach (var text in new[] { "first", "second", "third" })
        {
            manager.Speak(text, English);
            await speaking.Next("completed");
        }
        await Task.Delay(300);
        // After 300 ms all three are still held in the queue, so nothing was played while paused.
        Assert.Equal(3, manager.GetSpeaking().Count);

        // The ?. guards against null entries passed to the predicate. The value returned reports
        // paused, level 1 and not muted.
        var marked = manager.MarkMatching(item => item?.Text == "second");
        Assert.True(marked.IsPaused);
        Assert.Equal(1, marked.Level);
        Assert.False(marked.IsMuted);

        manager.Resume();
        await speaking.Next("resumed");
        // After Resume the marked item is skipped: first and third play, and second never starts.
        Assert.Equal("first", (await speaking.Next("started")).Text);
        await speaking.Next("stopped");
        Assert.Equal("third", (await speaking.Next("started")).Text);
        await speaking.Next("stopped");

        manager.Pause();
        await speaking.Next("paused");
        manager.Speak("never spoken", English);
        await speaking.Next("completed");
        // An item queued while paused is removed by ClearQueue and never played.
        manager.ClearQueue();
        Assert.Empty(manager.GetSpeaking());
    }

    [Fact]
    public async Task CurrentMatchesStopsTheItemBeingSpoken()
    {
        await using var speaking = await WithSapi();
        var manager = speaking.Manager;
        manager.Speak("this is a rather long sentence that would take several seconds to say in full", English);
        await speaking.Next("completed");
        var item = await speaking.Next("started");
        // A predicate that doesn't match returns false and leaves playback alone. One that matches
        // the current item returns true and stops it, so Stopped arrives within two seconds and
        // the file is under three seconds long.
        Assert.False(manager.CurrentMatches(i => i.Text == "something else"));
        Assert.True(manager.CurrentMatches(i => i == item));
        await speaking.Next("stopped", 2);
        Assert.True(Assert.Single(speaking.Played()).Seconds < 3);
    }

    [Fact]
    public async Task DefaultsFollowAliasesKeysAndNames()
    {
        await using var speaking = await WithSapi();
        var manager = speaking.Manager;
        int count = manager.GetVoiceProfiles().Count;
        // Profiles are found by their full name regardless of case; a partial name such as French
        // is not enough.
        Assert.True(manager.HasVoiceProfile("FRENCH (FRANCE)"));
        Assert.False(manager.HasVoiceProfile("French"));

        Assert.True(manager.SetDefaultByAlias("french (france)"));
        Assert.False(manager.SetDefaultByAlias("nobody"));
        // A profile set as default no longer counts as available, so one default lowers the count
        // by one.
        Assert.Equal(count - 1, manager.GetAvailableVoiceProfiles().Count);

        // "german" in the second list makes German a default, and the earlier French default is
        // gone, so this call replaces the defaults rather than adding to them.
        manager.SetDefaultVoices(new List<string> { English }, new List<string> { "german" });
        var defaults = manager.GetVoiceProfiles().Where(p => p.IsDefault).Select(p => p.VoiceName).OrderBy(n => n);
        Assert.Equal(new[] { English, "German" }, defaults);

        manager.ClearDefaultVoices();
        Assert.Equal(count, manager.GetAvailableVoiceProfiles().Count);
        // An empty key matches nothing, while the engine key sapi5 makes every profile a default
        // and leaves none available.
        Assert.False(manager.SetDefaultByKey(""));
        Assert.True(manager.SetDefaultByKey("sapi5"));
        Assert.Empty(manager.GetAvailableVoiceProfiles());
    }

    [Fact]
    public async Task SpeakAsyncUsesTheEngineVoiceChosenBySpeakWithAsync()
    {
        await using var speaking = await WithSapi();
        var manager = speaking.Manager;
        // Engine keys match regardless of case; with no voice chosen, SpeakAsync uses the first
        // profile.
        Assert.True(await manager.SpeakAsync("hello", "sapi5"));
        var first = await speaking.Next("completed");
        Assert.Equal(manager.GetVoiceProfiles()[0].VoiceName, first.VoiceName);

        // SpeakWithAsync fails for an unknown voice or engine. Once it succeeds, later SpeakAsync
        // calls for that engine use the chosen voice.
        Assert.False(await manager.SpeakWithAsync("sapi5", "no such voice"));
        Assert.False(await manager.SpeakWithAsync("nothing", English));
        Assert.True(await manager.SpeakWithAsync("SAPI5", "french (france)"));
        Assert.True(await manager.SpeakAsync("bonjour", "SAPI5"));
        Assert.Equal("French (France)", (await speaking.Next("completed")).VoiceName);
        // An unknown engine and an engine that was never started both return false.
        Assert.False(await manager.SpeakAsync("hello", "no engine"));
        Assert.False(await manager.SelectVoiceAsync(VoiceType.Google));

        // Waits out playback of both items so that no event is still pending when NothingRaised is
        // checked below.
        for (int i = 0; i < 2; i++)
        {
            await speaking.Next("started");
            await speaking.Next("stopped");
        }
        // Removing the engine also removes its profiles. After that, SpeakAsync returns false
        // without raising anything, and a second removal throws ArgumentException.
        await manager.RemoveVoiceAsync(VoiceType.SAPI5);
        Assert.Empty(manager.Voices);
        Assert.Empty(manager.GetVoiceProfiles());
        Assert.False(await manager.SpeakAsync("hello", "SAPI5"));
        Assert.True(speaking.NothingRaised);
        await Assert.ThrowsAsync<ArgumentException>(() => manager.RemoveVoiceAsync(VoiceType.SAPI5));
    }
}

[Collection("services")]
public class AudioDeviceMonitorTests
{
    [Fact]
    public void FollowsDevicesAddedChangedAndRemoved()
    {
        var monitor = new AudioDeviceMonitor();
        // The first entry of each list has the empty Guid as its Identifier.
        Assert.Equal(Guid.Empty, monitor.RenderDevices.First().Identifier);
        Assert.Equal(Guid.Empty, monitor.CaptureDevices.First().Identifier);
        Assert.Contains(monitor.RenderDevices, d => d.Label == "Speakers" && d.IsSuffixSuppressed);
        Assert.Contains(monitor.CaptureDevices, d => d.Label == "Microphone");

        var raised = new List<string>();
        monitor.RenderDeviceAdded += (s, d) => raised.Add("render added " + d.Label);
        monitor.RenderDeviceStateChanged += (s, d) => raised.Add("render state " + d.Label + " " + d.IsSuffixSuppressed);
        monitor.RenderDeviceRemoved += (s, d) => raised.Add("render removed " + d.Label);
        monitor.CaptureDeviceAdded += (s, d) => raised.Add("capture added " + d.Label);
        monitor.CaptureDeviceRemoved += (s, d) => raised.Add("capture removed " + d.Label);
        monitor.DevicesChanged += (s, e) => raised.Add("devices changed");
        monitor.EnumerationChanged += (s, e) => raised.Add("enumeration changed");

        // Each call below raises its events before returning, which is why raised can be checked
        // right after without waiting. Render changes are followed by DevicesChanged and capture
        // changes by EnumerationChanged, and disabling a render device reports IsSuffixSuppressed
        // as false.
        var speakers = MMDeviceEnumerator.AddDevice("HDMI", DataFlow.Render);
        var microphone = MMDeviceEnumerator.AddDevice("Webcam", DataFlow.Capture);
        MMDeviceEnumerator.SetDeviceState(speakers.ID, DeviceState.Disabled);
        MMDeviceEnumerator.RemoveDevice(speakers.ID);
        MMDeviceEnumerator.RemoveDevice(microphone.ID);
        Assert.Equal(new[]
        {
            "render added HDMI", "devices changed", "capture added Webcam", "enumeration changed",
            "render state HDMI False", "devices changed", "render removed HDMI", "devices changed",
            "capture removed Webcam", "enumeration changed"
        }, raised);
        Assert.DoesNotContain(monitor.RenderDevices, d => d.Label == "HDMI");

        raised.Clear();
        // OnDeviceStateChanged with Active for the removed webcam's ID adds it back as a capture
        // device, with the same two events as the first add.
        monitor.OnDeviceStateChanged(microphone.ID, DeviceState.Active);
        Assert.Equal(new[] { "capture added Webcam", "enumeration changed" }, raised);
    }
}
