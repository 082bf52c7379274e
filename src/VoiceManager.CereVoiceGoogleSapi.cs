/*
 * Registers the CereVoice cloud, Google or SAPI5 engine in engines, wires it to the manager's
 * start and stop handlers, then rebuilds the shared voice profile list through
 * LoadVoiceProfilesAsync. When the cloud paths catch a failed rebuild, they remove the engine
 * entry and detach the handlers so the same type can be connected again. An engine type that is
 * already present throws instead.
 */
using System;
using System.Threading.Tasks;
using Grpc.Core;
using Serilog;
using Speaker.Enums;

public partial class VoiceManager
{
	public async Task<bool> ConnectCereVoiceAsync(string endpoint, string credential)
	{
		// Checked first, so a second connect throws before any client is built.
		if (engines.ContainsKey(VoiceType.CereVoiceCloud))
		{
			throw new UnknownVoiceException(VoiceType.CereVoiceCloud);
		}
		CloudVoiceSpeaker cloudClient;
		cloudClient = new CloudVoiceSpeaker(endpoint, credential);
		// Runs before registration, so if it throws the exception reaches the caller and engines
		// is unchanged.
		await cloudClient.ValidateVoiceAsync();
		cloudClient.VoiceChanged += OnSpeakingStarted;
		cloudClient.VoiceStopped += OnSpeakingStopped;
		engines.Add(VoiceType.CereVoiceCloud, cloudClient);
		try
		{
			await LoadVoiceProfilesAsync();
			return true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "CereVoiceCloudHeadless\n");
			// Removing the entry and detaching both handlers puts the manager back as it was, so a
			// retry passes the ContainsKey check above.
			engines.Remove(VoiceType.CereVoiceCloud);
			cloudClient.VoiceChanged -= OnSpeakingStarted;
			cloudClient.VoiceStopped -= OnSpeakingStopped;
		}
		return false;
	}

	public async Task<bool> ConnectGoogleAsync(string credential)
	{
		if (engines.ContainsKey(VoiceType.Google))
		{
			throw new UnknownVoiceException(VoiceType.Google);
		}
		GoogleSpeechEngine googleClient = new GoogleSpeechEngine(credential);
		googleClient.VoiceChanged += OnSpeakingStarted;
		googleClient.VoiceStopped += OnSpeakingStopped;
		engines.Add(VoiceType.Google, googleClient);
		try
		{
			await LoadVoiceProfilesAsync();
			return true;
		}
		catch (RpcException ex)
		{
			Log.Error("GoogleVoice Engine Init failed.\n");
			Status status = ex.Status;
			Log.Error(status.ToString());
			engines.Remove(VoiceType.Google);
			googleClient.VoiceChanged -= OnSpeakingStarted;
			googleClient.VoiceStopped -= OnSpeakingStopped;
		}
		return false;
	}

	public async Task<bool> StartVoiceAsync(VoiceType voice)
	{
		if (engines.ContainsKey(voice))
		{
			throw new UnknownVoiceException(voice);
		}
		// Only SAPI5 is started here; SelectVoiceAsync turns this exception into a false result.
		if (voice != VoiceType.SAPI5)
		{
			throw new ArgumentOutOfRangeException(string.Format("{0} engine init failed", voice));
		}
		SapiVoiceEngine sapiEngine = new SapiVoiceEngine();
		sapiEngine.VoiceChanged += OnSpeakingStarted;
		sapiEngine.VoiceStopped += OnSpeakingStopped;
		engines.Add(voice, sapiEngine);
		await LoadVoiceProfilesAsync();
		return true;
	}
}
