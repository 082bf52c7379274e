// The library's one short example: dotnet run --project example -- "some text" ["voice name" | random]
// Registers the SAPI5 engine, speaks the text, waits until it has been played and prints the voice and the WAV
// that the audio device stand-in wrote (to SPEAKER_AUDIO_DIR, by default a folder in the temp directory).
// A blank text or an unknown voice ends it with a one-line message and exit code 1.
using Speaker.Enums;

var text = args.Length > 0 ? args[0] : "Hello from the speaker.";
var folder = Environment.GetEnvironmentVariable("SPEAKER_AUDIO_DIR");
if (string.IsNullOrEmpty(folder))
{
    folder = Path.Combine(Path.GetTempPath(), "speaker-example");
    Environment.SetEnvironmentVariable("SPEAKER_AUDIO_DIR", folder);
}
Directory.CreateDirectory(folder);

var manager = new VoiceManager();
var queued = false;
manager.Completed += (_, _) => queued = true;
var done = new TaskCompletionSource<SpeechItem>(TaskCreationOptions.RunContinuationsAsynchronously);
manager.Stopped += (_, item) => done.TrySetResult(item);
manager.StateChanged += (_, state) =>
{
    if (state == State.Error)
    {
        done.TrySetException(new InvalidOperationException("The engine could not speak the text."));
    }
};
await manager.StartVoiceAsync(VoiceType.SAPI5);
var voice = args.Length > 1 ? args[1] : manager.GetVoiceProfileNames().First(name => name.StartsWith("English"));
try
{
    manager.Speak(text, voice);
    if (!queued)
    {
        Console.WriteLine("Nothing to speak: the text is blank.");
        return 1;
    }
    var spoken = await done.Task;
    var wav = new DirectoryInfo(folder).GetFiles("*.wav").OrderBy(file => file.LastWriteTimeUtc).Last();
    Console.WriteLine("Voice: " + spoken.VoiceName);
    Console.WriteLine("WAV: " + wav.FullName);
}
catch (VoiceException e)
{
    Console.WriteLine(e.Message);
    return 1;
}
finally
{
    await manager.EnumerateVoicesAsync();
}
return 0;
