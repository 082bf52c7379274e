/*
 * Speaks text through IBM Watson's TextToSpeechService, created after the given value is stored in
 * the process environment. GetVoicesAsync copies the service's voices into a field and returns
 * them as profiles sorted by name. Speak blocks on SpeakAsync, which turns pitch and rate into
 * clamped prosody values, builds SSML around the text and synthesizes it. It then plays the result
 * through the inherited StartPlayback.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using IBM.Watson.TextToSpeech.v1;
using IBM.Cloud.SDK.Core.Http;
using IBM.Watson.TextToSpeech.v1.Model;
using System.IO;
using NAudio.Wave;
using Speaker.Enums;

internal class WatsonSpeechEngine : VoicePlayer {

	private readonly TextToSpeechService ttsService;

	private List<Voice> voices;

	public WatsonSpeechEngine(string environmentValue) {
		Environment.SetEnvironmentVariable("", environmentValue);
		ttsService = new TextToSpeechService();
		currentVoiceType = VoiceType.Watson;
	}

	public override async Task<List<VoiceProfile2>> GetVoicesAsync() {
		// ListVoices blocks and the method has no await, so the whole list is fetched on the
		// caller's thread before the task is returned.
		DetailedResponse<Voices> response = ttsService.ListVoices();
		voices = new List<Voice>();
		foreach (Voice item in response.Result._Voices) {
			voices.Add(item);
		}
		List<VoiceProfile2> list = new List<VoiceProfile2>();
		IOrderedEnumerable<VoiceProfile2> collection = voices.Select((Voice voice) => new VoiceProfile2(voice)).OrderBy((VoiceProfile2 profile) => profile.VoiceName);
		list.AddRange(collection);
		return list;
	}

	public override void Speak(SpeechItem item) {
		SpeakAsync(item).Wait();
	}

	internal async Task SpeakAsync(SpeechItem item) {
		Voice voice = item.VoiceSource as Voice;
		List<string> prosody = new List<string>();

		// Pitch is scaled by 5 and clamped to [-100, 100], and zero adds nothing: Pitch 30 gives
		// 150, clamped to 100, while Pitch -4 gives -20.
		double pitch = item.Pitch * 5d;
		if (pitch != 0d) {
			if (pitch < -100d) {
				pitch = -100d;
			} else if (pitch > 100d) {
				pitch = 100d;
			}
			prosody.Add("" + pitch.ToString("") + "");
		}

		// This works out to (Rate - 1) * 5, so 1 is neutral and adds nothing: Rate 3 gives 10, and
		// Rate -30 gives -155, clamped to -100.
		double rate = (1d - item.Rate) * 5d * -1d;
		if (rate != 0d) {
			if (rate < -100d) {
				rate = -100d;
			} else if (rate > 100d) {
				rate = 100d;
			}
			prosody.Add("" + rate.ToString("") + "");
		}

		StringBuilder ssml = new StringBuilder();
		ssml.Append("");
		if (prosody.Count > 0) {
			string attributes = string.Join("", prosody);
			ssml.Append("" + attributes + "");
			ssml.Append(item.Text);
			ssml.Append("");
		} else {
			ssml.Append(item.Text);
		}
		ssml.Append("");
		item.Ssml = ssml.ToString();
		item.Priority = item.Text.Length;
		item.Retries = ssml.Length;

		DetailedResponse<MemoryStream> response = ttsService.Synthesize(item.Ssml, "", voice.Name, null, null);
		MemoryStream stream = response.Result;
		byte[] buffer = new byte[stream.Length];
		await stream.ReadAsync(buffer, 0, buffer.Length);

		// The bytes are fed to the buffer as samples of this format, so the service must return
		// headerless 22050 Hz 16-bit mono PCM.
		WaveFormat format = new WaveFormat(22050, 16, 1);
		BufferedWaveProvider provider = new BufferedWaveProvider(format);
		item.AudioFormat = format;
		provider.ReadFully = false;
		provider.BufferLength = (int)stream.Length;
		provider.AddSamples(buffer, 0, buffer.Length);
		item.AudioData = buffer;
		StartPlayback(provider, VoiceType.Watson, item.ParentId, item.Volume);
	}

}
