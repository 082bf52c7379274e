/*
 * Speaks text through a remote synthesis client. The login and password are kept from construction
 * and used by IsAvailableAsync to authenticate. GetVoicesAsync returns the voices sorted by name.
 * SpeakAsync turns a SpeechItem's rate and pitch into whole numbers, synthesizes the text, stores
 * the audio and its format on the item, and then starts playback; Speak blocks until it finishes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;
using Acapela;
using Acapela.Core;

internal class CloudSpeaker : VoicePlayer
{
    private readonly string login;
    private readonly string password;
    private readonly AcapelaClient client;

    public CloudSpeaker(string login, string password) {
        this.login = login;
        this.password = password;
        currentVoiceType = VoiceType.AcapelaCloud;
        client = new AcapelaClient();
    }

    public async Task<bool> IsAvailableAsync() {
        return await client.Authenticate(login, password);
    }

    public async Task ConnectAsync() {
        await client.SubmitAsync();
    }

    public override async Task<List<VoiceProfile2>> GetVoicesAsync() {
        List<UserProfile> voices =
            await client.GetVoicesAsync().ConfigureAwait(false);
        List<VoiceProfile2> profiles = new List<VoiceProfile2>();
        profiles.AddRange(voices.Select(v =>
            new VoiceProfile2(v)).OrderBy(p => p.VoiceName));
        return profiles;
    }

    public override void Speak(SpeechItem item) {
        SpeakAsync(item).Wait();
    }

    internal async Task SpeakAsync(SpeechItem item) {
        UserProfile voice = item.VoiceSource as UserProfile;

        // Item rate 1 maps to 100 and each step adds 10, so a rate of 3 gives 120 and -10 gives
        // -10, which is raised to 30.
        double rate = (item.Rate - 1d) * 10d + 100d;
        if (rate != 0) {
            if (rate < 30)
                rate = 30;
            if (rate > 300)
                rate = 300;
        }

        // Pitch 0 maps to 100 and each step adds 5, so a pitch of 4 gives 120; the result is held
        // to 50..150.
        double pitch = item.Pitch * 5d + 100d;
        if (pitch != 0) {
            if (pitch < 50)
                pitch = 50;
            if (pitch > 150)
                pitch = 150;
        }

        item.Priority = item.Text.Length;
        MemoryStream stream = await client.SynthesizeAsync(voice, item.Text, (int)rate,
            (int)pitch);
        byte[] buffer = stream.ToArray();
        // The synthesized bytes are treated as 22050 Hz, 16-bit mono audio without being checked.
        WaveFormat audioFormat = new WaveFormat(22050, 16, 1);
        item.AudioData = buffer;
        BufferedWaveProvider bwp = new BufferedWaveProvider(audioFormat);
        // The buffer is sized to the whole clip so that one AddSamples call fits every byte.
        bwp.BufferLength = buffer.Length;
        bwp.AddSamples(buffer, 0, (int)stream.Length);
        item.AudioFormat = audioFormat;
        // With ReadFully off, reading ends once the buffered audio runs out instead of returning
        // silence.
        bwp.ReadFully = false;
        StartPlayback(bwp, VoiceType.AcapelaCloud, item.ParentId, item.Volume);
        stream.Dispose();
    }
}
