using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Serilog;
using Speaker.Enums;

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
	private readonly ManualResetEventSlim speakingSignal;
	private readonly ManualResetEventSlim pausedSignal;
	private readonly Dictionary<VoiceType, ISpeechEngine> engines = new();
	private readonly Dictionary<VoiceType, VoiceProfile2> chosenVoices = new();
	private bool isBusy;

	private EventHandler<SpeechItem> SpeakingStarted;
	private EventHandler<SpeechItem> SpeakingStopped;
	private EventHandler<SpeechItem> pausedHandler;
	private EventHandler<SpeechItem> resumedHandler;
	private EventHandler<SpeechItem> submittedHandler;
	private EventHandler<State> stateChangedHandler;
	private EventHandler<SpeechItem> InfoMessageEventHandler;
	private EventHandler<SpeechItem> ErrorMessageEventHandler;


	/// <summary>
	/// Both signals start unset, so a new manager reports neither paused nor idle.
	/// </summary>
	public bool IsPaused => speakingSignal.IsSet; 
	public bool IsIdle => pausedSignal.IsSet; 

	/// <summary>
	/// ToList returns a snapshot, so changes to it never reach the engines.
	/// </summary>
	public List<VoiceType> Voices => engines.Keys.ToList();
	
	public VoiceManager()
	{
		random = new Random(DateTime.Now.Millisecond);
		voiceProfiles = new List<VoiceProfile2>();
		_queue = new System.Collections.Concurrent.ConcurrentQueue<SpeechItem>();
		speakingSignal = new ManualResetEventSlim(false);
		pausedSignal = new ManualResetEventSlim(false);
		cancellation = new CancellationTokenSource();
		// The worker starts here, before any voice is selected, so it runs from construction with
		// no engines.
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
		add => stateChangedHandler += value;
		remove => stateChangedHandler -= value;
	}

	public async Task<bool> SelectVoiceAsync(VoiceType voiceType)
	{
		// An existing entry is kept. A duplicate returns false, the same result as an engine that can't be made.
		if (engines.ContainsKey(voiceType))
		{
			Log.Information("Already have this voice: "+ voiceType.ToString());
			return false;
		}

		try
		{
			return await StartVoiceAsync(voiceType);
		}
		catch (ArgumentOutOfRangeException)
		{
			Log.Warning("I don't know this voice yet: "+voiceType.ToString());
			return false;
		}
	}

	public async Task<bool> SpeakAsync(string message, string voice)
	{
		// Parsing ignores case and also accepts numeric strings. An unrecognised name falls back
		// to AmazonPolly.
		bool exists = Enum.TryParse(voice, true, out VoiceType enumValue);
		if (!exists)
		{
			return await PushAsync(message, VoiceType.AmazonPolly);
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
	
		// The named voice of this engine becomes the one PushAsync speaks its messages with.
		VoiceProfile2 voice = voiceProfiles.FirstOrDefault(p => p.Provider == voiceType && string.Equals(p.VoiceName, voiceName, StringComparison.OrdinalIgnoreCase));
		if (voice != null)
		{
			chosenVoices[voiceType] = voice;
			Log.Information("Init done, voice {0} : {1}", voice.VoiceName, voiceType.ToString());
			return true;
		}
		
		Log.Warning("I don't know this voice yet: "+voiceType.ToString());
		return false;
	}

	/// <summary>
	/// Queues the message with the engine's voice chosen by SpeakWithAsync, else its first voice; false when
	/// the engine has no voice.
	/// </summary>
	public async Task<bool> PushAsync(string message, VoiceType voiceType)
	{
		if (!chosenVoices.TryGetValue(voiceType, out VoiceProfile2 voice))
		{
			voice = voiceProfiles.FirstOrDefault(p => p.Provider == voiceType);
		}
		if (voice == null)
		{
			return false;
		}
		Enqueue(new SpeechItem(message, false, voice));
		return true;
	}
}
