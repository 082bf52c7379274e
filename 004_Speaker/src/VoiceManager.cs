using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Serilog;
using Speaker.DeviceStuff;
using Speaker.Enums;
using Speaker.Utils;
using Speaker.Voice;

// ReSharper disable TooManyDependencies
// ReSharper disable ClassTooBig
// ReSharper disable FileTooBig

public partial class VoiceManager
{
	private readonly System.Random random;
	private readonly List<VoiceProfile2> voiceProfiles;
	private readonly System.Collections.Concurrent.ConcurrentQueue<SpeechItem> _queue;
	private readonly Thread worker;
	private readonly CancellationTokenSource cancellation;
	private SpeechItem? currentRequest;
	private State state;
	private readonly ManualResetEventSlim pausedSignal;
	private readonly ManualResetEventSlim resumeSignal;
	private readonly Dictionary<VoiceType, ISpeechEngine> voiceInfos = new();

	private EventHandler<SpeechItem> SpeakingStarted;
	private EventHandler<SpeechItem> SpeakingStopped;
	private EventHandler<SpeechItem> pausedHandler;
	private EventHandler<SpeechItem> resumedHandler;
	private EventHandler<SpeechItem> submittedHandler;
	private EventHandler<State> StateChanged2;


	/// <summary>
	/// Both signals start unset, so a new manager reports neither paused nor idle.
	/// </summary>
	public bool IsPaused => pausedSignal.IsSet; 
	public bool IsIdle => resumeSignal.IsSet; 

	/// <summary>
	/// ToList returns a snapshot, so changes to it never reach voiceInfos.
	/// </summary>
	public List<VoiceType> Voices => voiceInfos.Keys.ToList();
	
	public VoiceManager()
	{
		random = new Random(DateTime.Now.Millisecond);
		voiceProfiles = new List<VoiceProfile2>();
		_queue = new System.Collections.Concurrent.ConcurrentQueue<SpeechItem>();
		pausedSignal = new ManualResetEventSlim(false);
		resumeSignal = new ManualResetEventSlim(false);
		cancellation = new CancellationTokenSource();
		// The worker starts here, before any voice is selected, so it runs from construction with
		// an empty voiceInfos.
		worker = new Thread(RunQueueAsync);
		worker.Start();
	}

	public event EventHandler<SpeechItem> Started
	{
		add => SpeakingStarted += value;
		remove => SpeakingStarted -= value;
	}

	public event EventHandler<SpeechItem> Stopped
	{
		add => SpeakingStopped += value;
		remove => SpeakingStopped -= value;
	}

	public event EventHandler<SpeechItem> Paused
	{
		add => pausedHandler += value;
		remove => pausedHandler -= value;
	}

	public event EventHandler<SpeechItem> Resumed
	{
		add => resumedHandler += value;
		remove => resumedHandler -= value;
	}

	public event EventHandler<SpeechItem> Completed
	{
		add => submittedHandler += value;
		remove => submittedHandler -= value;
	}

	public event EventHandler<State> StateChanged
	{
		add => StateChanged2 += value;
		remove => StateChanged2 -= value;
	}

	public async Task<bool> SelectVoiceAsync(VoiceType voiceType)
	{
		// An existing entry is kept. A duplicate returns false, the same result as a failed Init.
		if (voiceInfos.ContainsKey(voiceType))
		{
			Log.Information("Already have this voice: "+ voiceType.GetEnumDescription());
			return false;
		}

		VoiceAbstract voice = VoiceFactory.CreateVoice(voiceType);

		if (voice.Init())
		{
			voice.PlaybackEndedAction = OnPlaybackEnded;
			// Returns true once Init succeeds, but the voice is registered only when it reports
			// device info.
			if (voice.GetDeviceInfo != null)
			{
				voiceInfos[voiceType] = new ISpeechEngine(voice, voice.GetDeviceInfo.Value);
				Log.Information("Init done, voice {0} : {1}", voiceInfos[voiceType].GetDeviceInfo.Friendly, voiceType.GetEnumDescription());
			}

			return true;
		}

		Log.Warning("I don't know this voice yet: "+voiceType.GetEnumDescription());
		return false;
	}

	public async Task<bool> SpeakAsync(string message, string voice)
	{
		// Parsing ignores case and also accepts numeric strings. An unrecognised name falls back
		// to AwsPolly and overwrites any existing AwsPolly entry with a new engine and an empty
		// DeviceInfo.
		bool exists = Enum.TryParse(voice, true, out VoiceType enumValue);
		if (!exists)
		{
			voiceInfos[VoiceType.AwsPolly] = new ISpeechEngine(VoiceFactory.CreateVoice(VoiceType.AwsPolly), new DeviceInfo());
			return await PushAsync(message, VoiceType.AwsPolly);
		}

		return await PushAsync(message, enumValue);
	}
	
	public async Task<bool> SpeakWithAsync(string voiceEngine, string voiceName)
	{
		bool exists = Enum.TryParse(voiceEngine, true, out VoiceType voiceType);
		if (!exists)
		{
			Log.Warning("I don't know this voice yet: "+voiceEngine);
			return false;
		}
	
		VoiceAbstract voice = VoiceFactory.CreateVoice(voiceType);
		// Unlike SelectVoiceAsync, this overwrites an existing engine of the same type.
		if (voice.Init(voiceName))
		{
			voice.PlaybackEndedAction = OnPlaybackEnded;
			if (voice.GetDeviceInfo != null)
			{
				voiceInfos[voiceType] = new ISpeechEngine(voice, voice.GetDeviceInfo.Value);
				Log.Information("Init done, voice {0} : {1}", voiceInfos[voiceType].GetDeviceInfo.Friendly, voiceType.GetEnumDescription());
			}

			return true;
		}
		
		Log.Warning("I don't know this voice yet: "+voiceType.GetEnumDescription());
		return false;
	}
}
