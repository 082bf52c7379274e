/*
 * Turns speech requests into cloud-synthesized audio and plays it. The constructor stores the
 * credentials and creates the client; ValidateVoiceAsync signs in with those credentials,
 * InitializeAsync refreshes the session, and GetVoicesAsync lists the voices. SynthesizeAsync maps
 * pitch and rate into clamped attributes, wraps the normalized text, sends it through the client
 * and hands the returned audio to StartPlayback.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;
using Speaker.Enums;
using Module = Speaker.Helpers.Module;
internal class CloudVoiceSpeaker : VoicePlayer
{
 private readonly string _clientId;
 private readonly string _secretKey;
 private readonly SpeechApiClient _client;
 public CloudVoiceSpeaker(string clientId, string secretKey)
 {
  _clientId = clientId;
  _secretKey = secretKey;
  currentVoiceType = VoiceType.CereVoiceCloud;
  _client = new SpeechApiClient();
 }
 /// <summary>
 /// Returns the client's sign-in result for the credentials stored by the constructor.
 /// </summary>
 public Task<bool> ValidateVoiceAsync()
 {
  return Run();
  async System.Threading.Tasks.Task<bool> Run()
  {
   return await _client.SignInAsync(_clientId, _secretKey);
  }
 }
 public Task InitializeAsync()
 {
  return Run();
  async System.Threading.Tasks.Task Run()
  {
   await _client.RefreshSessionAsync();
  }
 }
 public async override System.Threading.Tasks.Task<List<VoiceProfile2>> GetVoicesAsync()
 {
  var voices = await _client.GetVoicesAsync().ConfigureAwait(false);
  var profiles = new List<VoiceProfile2>();
  // Each voice is wrapped in a VoiceProfile2, and the list is sorted by VoiceName.
  profiles.AddRange(voices.Select(voice => new VoiceProfile2(voice)).OrderBy(profile => profile.VoiceName));
  return profiles;
 }
 public override void Speak(SpeechItem parameters)
 {
  // Blocks the caller until synthesis and the hand-off to playback complete.
  SynthesizeAsync(parameters).Wait();
 }
 internal async System.Threading.Tasks.Task SynthesizeAsync(SpeechItem parameters)
 {
  // `as` yields null when VoiceSource is not a CereVoice.
  var _CereVoice = parameters.VoiceSource as CereVoice;
  var _Text = StringExtensions.NormalizeCommand(parameters.Text);
  var _ProsodyAttributes = new List<string>();
  // Pitch maps linearly around 100, so a pitch of 4 gives 120. A pitch of 0 gives exactly 100 and
  // adds no attribute.
  double _Pitch = 100d + parameters.Pitch * 5d;
  if (_Pitch != 100d)
  {
   if (_Pitch < -190d)
   {
    _Pitch = -190d;
   }
   else if (_Pitch > 200d)
   {
    _Pitch = 200d;
   }
   _ProsodyAttributes.Add(Module.p<string>(1912058525)
                      + _Pitch.ToString(Module.r<string>(-1527732357))
                      + Module.q<string>(-674184999));
  }
  // This equals (Rate - 1) * 5, so a rate of 3 gives 10 and a rate of 1 gives 0, which is skipped.
  double _Rate = (1d - parameters.Rate) * 5d * -1d;
  if (_Rate != 0d)
  {
   if (_Rate < -100d)
   {
    _Rate = -100d;
   }
   else if (_Rate > 100d)
   {
    _Rate = 100d;
   }
   _ProsodyAttributes.Add(Module.s<string>(1371946815)
                      + _Rate.ToString(Module.s<string>(-1426706164))
                      + Module.q<string>(-674184999));
  }
  var _SsmlBuilder = new StringBuilder();
  _SsmlBuilder.Append(Module.o<string>(2044145823));
  // The wrapper around the text is added only when pitch or rate produced an attribute.
  if (_ProsodyAttributes.Count > 0)
  {
   var _Prosody = string.Join(Module.q<string>(957330016), _ProsodyAttributes);
   _SsmlBuilder.Append(Module.s<string>(1141031117) + _Prosody + Module.s<string>(1316455892));
   _SsmlBuilder.Append(_Text);
   _SsmlBuilder.Append(Module.s<string>(374403937));
  }
  else
  {
   _SsmlBuilder.Append(_Text);
  }
  _SsmlBuilder.Append(Module.p<string>(7959143));
  parameters.Ssml = _SsmlBuilder.ToString();
  parameters.Priority = parameters.Text.Length;
  parameters.Retries = _SsmlBuilder.Length;
  var _CloudAudio = await _client.SynthesiseTextAsync(_CereVoice, parameters.Ssml);
  var _AudioBytes = _CloudAudio.ToArray();
  // The returned audio is treated as 16-bit mono at the voice's sample rate.
  var _WaveFormat = new WaveFormat(_CereVoice.SampleRate, 16, 1);
  var _Provider = new BufferedWaveProvider(_WaveFormat);
  // The buffer is sized to the returned audio so that all of it fits in the single AddSamples
  // call.
  _Provider.BufferLength = _AudioBytes.Length;
  // With ReadFully false, reads return only buffered data instead of padding with silence.
  _Provider.ReadFully = false;
  _Provider.AddSamples(_CloudAudio.GetBuffer(), 0, (int)_CloudAudio.Length);
  parameters.AudioFormat = _WaveFormat;
  parameters.AudioData = _AudioBytes;
  StartPlayback(_Provider, VoiceType.CereVoiceCloud, parameters.ParentId, parameters.Volume);
  _CloudAudio.Dispose();
 }
}
