/*
 * The tests connect each cloud speech engine to the VoiceManager of a Speaking helper, speak a
 * phrase and check what the manager registered and played. SpeaksThrough is the shared path:
 * connect, check the catalogue, speak, await the completed, started and stopped events in that
 * order, then open the WAV the helper wrote into its folder. SpeaksFasterAtAHigherRate compares
 * audio sizes at two rates. The last two tests check that refused credentials register nothing and
 * that a failed item still lets a later SAPI5 voice play. Every test is in the xUnit "services"
 * collection, so none of them runs in parallel with another test of that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acapela;
using NAudio.Wave;
using Speaker.Enums;

/// <summary>Each cloud engine connected through VoiceManager the way a caller connects it.</summary>
[Collection("services")]
public class CloudEngineTests
{
    /// <summary>
    /// Taken from ServicesCollection, so these tests and the HTTP client tests sign in with one
    /// pair.
    /// </summary>
    private const string Login = ServicesCollection.Login, Password = ServicesCollection.Password;

    /// <summary>
    /// Connects, finds the voice in the catalogue and speaks with it at rate 2 and pitch 4; the WAV's rate and length,
    /// the item's audio as long as the WAV, the SSML's prosody. An engine whose SSML tags are hidden strings speaks
    /// them too, digits that take half a minute: that item is stopped after a while.
    /// </summary>
    private static async Task SpeaksThrough(Func<VoiceManager, Task<bool>> connect, VoiceType engine, string voice,
        int sampleRate, bool hiddenTags = false, string ssml = null)
    {
        // await using disposes the helper when the method ends, even after a failed assertion.
        await using var speaking = new Speaking();
        Assert.True(await connect(speaking.Manager));
        // Voices must hold exactly this one engine, so connecting adds it once and adds nothing
        // else.
        Assert.Equal(new[] { engine }, speaking.Manager.Voices);
        Assert.Contains(voice, speaking.Manager.GetVoiceProfileNames());
        // Every profile must belong to the engine just connected, because no other engine was
        // started on this manager.
        Assert.All(speaking.Manager.GetVoiceProfiles(), p => Assert.Equal(engine, p.Provider));

        // Rate 2 and pitch 4 come out as rate 5% and pitch 20% (Polly) or 20Hz (Azure) in the SSML
        // that those tests expect; the & is escaped as &amp; there.
        speaking.Manager.Speak("the quick brown fox & hound", voice, 2, 1f, 4);
        // Events are awaited in the order the manager raises them: completed first, then started
        // with the longer wait of 30, then stopped.
        await speaking.Next("completed");
        var item = await speaking.Next("started", 30);
        Assert.Equal(voice, item.VoiceName);
        // Here the spoken tags make the item long, so it must still be the current item 1.5 s
        // later, before it is stopped.
        if (hiddenTags)
        {
            Assert.Contains("the quick brown fox", item.Ssml);
            await Task.Delay(1500);
            Assert.True(speaking.Manager.CurrentMatches(i => i == item));
        }
        await speaking.Next("stopped");
        await speaking.Becomes(State.Waiting);
        var played = Assert.Single(speaking.Played());
        // The played clip must be longer than 0.8 s and peak above 0.1, so silence or a cut clip
        // fails; the message prints both values.
        Assert.True(played.Seconds > 0.8 && played.Peak > 0.1, $"{played.Seconds} s, peak {played.Peak}");
        using var reader = new WaveFileReader(Path.Combine(speaking.Folder, played.Name));
        Assert.Equal(sampleRate, reader.WaveFormat.SampleRate);
        // WaveFileReader.Length is the byte count of the data chunk, so AudioData must hold
        // exactly the samples written, not the header.
        if (!hiddenTags)
        {
            Assert.Equal(reader.Length, item.AudioData.Length);
        }
        if (ssml != null)
        {
            Assert.Contains(ssml, item.Ssml);
        }
    }

    /// <summary>The same text at rate 10 takes less audio than at rate 1; the items, for a look at their SSML.</summary>
    public static async Task<SpeechItem[]> SpeaksFasterAtAHigherRate(Func<VoiceManager, Task<bool>> connect, string voice)
    {
        // Speaks the same text at rate 1 and then at rate 10 on one manager and keeps both items.
        await using var speaking = new Speaking();
        Assert.True(await connect(speaking.Manager));
        var items = new SpeechItem[2];
        for (int i = 0; i < 2; i++)
        {
            speaking.Manager.Speak("salt & pepper, bread & butter", voice, i == 0 ? 1 : 10);
            await speaking.Next("completed");
            items[i] = await speaking.Next("started", 30);
            await speaking.Next("stopped");
        }
        // Rate 10 must take under 70% of the bytes of rate 1: 100000 bytes at rate 1 allow at most
        // 69999 at rate 10.
        Assert.True(items[1].AudioData.Length < items[0].AudioData.Length * 0.7,
            $"{items[1].AudioData.Length} bytes at rate 10, {items[0].AudioData.Length} at rate 1");
        return items;
    }

    /// <summary>
    /// Polly is expected at 16000 Hz, with prosody given as percentages.
    /// </summary>
    [Fact]
    public Task AmazonPolly() => SpeaksThrough(m => m.ConnectAmazonPollyAsync("AKIDEXAMPLE", "secret"),
        VoiceType.AmazonPolly, "English (America) | (en-US) | standard", 16000,
        ssml: "<prosody rate=\"5%\" pitch=\"20%\">the quick brown fox &amp; hound</prosody>");

    /// <summary>
    /// The path goes into an environment variable whose name is a hidden string, so it has no effect: the stand-in
    /// reads GOOGLE_APPLICATION_CREDENTIALS as the host set it.
    /// </summary>
    [Fact]
    public Task Google() => SpeaksThrough(m => m.ConnectGoogleAsync(null),
        VoiceType.Google, "gmw/en-US | Male", 22050, true);

    /// <summary>
    /// Azure is expected at 48000 Hz; the fragment checks the namespace, the language, the voice
    /// name and the prosody together.
    /// </summary>
    [Fact]
    public Task MicrosoftAzure() => SpeaksThrough(m => m.ConnectAzureAsync("key", "westeurope"),
        VoiceType.MicrosoftAzure, "English (America)", 48000, ssml: "xmlns='http://www.w3.org/2001/10/synthesis' " +
        "xml:lang='en-us'><voice name='gmw/en-US'><prosody rate='5%' pitch='20Hz'>the quick brown fox &amp; hound");

    [Fact]
    public Task Acapela() => SpeaksThrough(m => m.ConnectAcapelaAsync(Login, Password),
        VoiceType.AcapelaCloud, "English (America) | 0", 22050);

    [Fact]
    public Task AcapelaSpeedFollowsTheRate() =>
        SpeaksFasterAtAHigherRate(m => m.ConnectAcapelaAsync(Login, Password), "English (America) | 0");

    /// <summary>
    /// hiddenTags is true, so the audio length check is skipped and the long item is watched
    /// instead.
    /// </summary>
    [Fact]
    public Task CereVoice() => SpeaksThrough(m => m.ConnectCereVoiceAsync(Login, Password),
        VoiceType.CereVoiceCloud, "English_(America) | 0 | English", 22050, true);

    [Fact]
    public Task UberDuck() => SpeaksThrough(m => m.ConnectUberDuckAsync(Login, Password, 30),
        VoiceType.UberDuck, "en-US | gmw | english", 22050);

    /// <summary>
    /// Some refused connects return false and others throw, by engine; at the end Voices and the
    /// profiles must both be empty, so no failed connect leaves a partial registration.
    /// </summary>
    [Fact]
    public async Task RefusedCredentialsLeaveNoEngineRegistered()
    {
        await using var speaking = new Speaking();
        var manager = speaking.Manager;
        Assert.False(await manager.ConnectAmazonPollyAsync("", "secret"));
        Assert.False(await manager.ConnectAzureAsync("", "westeurope"));
        Assert.False(await manager.ConnectTtsMonsterAsync("key", "token"));
        await Assert.ThrowsAsync<AuthException>(() => manager.ConnectAcapelaAsync(Login, "wrong"));
        await Assert.ThrowsAsync<DataProcessingException>(() => manager.ConnectCereVoiceAsync(Login, "wrong"));
        await Assert.ThrowsAsync<ArgumentException>(() => manager.AddWatsonVoiceAsync("apikey"));
        // The variable points at a file that does not exist, and ConnectGoogleAsync(null) must
        // then throw InvalidOperationException.
        Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", "/nonexistent/key.json");
        try
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => manager.ConnectGoogleAsync(null));
        }
        finally
        {
            // Cleared in finally so the missing path does not reach later tests in the same
            // process.
            Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", null);
        }
        Assert.Empty(manager.Voices);
        Assert.Empty(manager.GetVoiceProfiles());
    }

    [Fact]
    public async Task AWrongUberDuckSecretFailsTheItemNotTheQueue()
    {
        await using var speaking = new Speaking();
        var manager = speaking.Manager;
        // A wrong UberDuck secret still connects; connecting again with the right pair throws
        // UnknownVoiceException, and the item spoken then fails, putting the manager in
        // State.Error with nothing played.
        Assert.True(await manager.ConnectUberDuckAsync(Login, "wrong", 30));
        await Assert.ThrowsAsync<UnknownVoiceException>(() => manager.ConnectUberDuckAsync(Login, Password, 30));
        manager.Speak("hello", "en-US | gmw | english");
        await speaking.Next("completed");
        await speaking.Becomes(State.Error);
        Assert.Empty(speaking.Played());

        // After the error a SAPI5 voice still speaks a new item and plays one file whose name
        // starts "Speakers-", so the queue is not stuck.
        Assert.True(await manager.StartVoiceAsync(VoiceType.SAPI5));
        manager.Speak("the queue goes on", "English (America)");
        Assert.Equal("the queue goes on", (await speaking.Next("completed")).Text);
        await speaking.Next("started");
        await speaking.Next("stopped");
        Assert.StartsWith("Speakers-", Assert.Single(speaking.Played()).Name);
    }
}
