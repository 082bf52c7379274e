/*
 * Connects the Acapela and Amazon Polly engines through explicit async state machines, and holds
 * the small predicate classes that the profile lookups in the other VoiceManager parts pass to
 * LINQ and ForEach. Each connect method fills a struct with its arguments, starts it through
 * AsyncTaskMethodBuilder and returns the builder's task. The struct's MoveNext then rejects a
 * duplicate engine, registers the client with the manager's handlers and rebuilds voiceProfiles.
 * When it catches a failed rebuild, it undoes the registration and yields false. The filters
 * compare a profile's VoiceName or Provider text, ignoring case.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Amazon.Polly;

public partial class VoiceManager
{
	public Task<bool> ConnectAcapelaAsync(string login, string password)
	{
		AcapelaVoiceLoaderStateMachine stateMachine = default(AcapelaVoiceLoaderStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.owner = this;
		stateMachine.login = login;
		stateMachine.password = password;
		// -1 marks a fresh machine; MoveNext treats any state other than 0 or 1 as the start.
		stateMachine.state = -1;
		// Start runs MoveNext on the calling thread up to the first await that is not yet
		// complete, so the duplicate check and client creation happen before this method returns.
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	/// <summary>
	/// Same shape as ConnectAcapelaAsync, but the Polly client is registered without an
	/// availability check.
	/// </summary>
	public Task<bool> ConnectAmazonPollyAsync(string accessKey, string secretKey)
	{
		AmazonVoiceLoaderStateMachine stateMachine = default(AmazonVoiceLoaderStateMachine);
		stateMachine.builder = AsyncTaskMethodBuilder<bool>.Create();
		stateMachine.owner = this;
		stateMachine.accessKey = accessKey;
		stateMachine.secretKey = secretKey;
		stateMachine.state = -1;
		stateMachine.builder.Start(ref stateMachine);
		return stateMachine.builder.Task;
	}

	/// <summary>
	/// Stateless predicates shared through one instance. IsAvailable is true exactly when IsDefault
	/// is false, the same test SelectAvailableProfile uses to pick random voices, and
	/// MarkUnavailable clears IsDefault to match.
	/// </summary>
	private sealed class PredicateCache
	{
		public static readonly PredicateCache Instance = new PredicateCache();

		internal bool IsEnabled(ISpeechEngine engine)
		{
			return engine != null;
		}

		internal string DescribeProfile(VoiceProfile2 profile)
		{
			return profile.VoiceName;
		}

		internal void MarkUnavailable(VoiceProfile2 profile)
		{
			profile.IsDefault = false;
		}

		internal bool IsAvailable(VoiceProfile2 profile)
		{
			return !profile.IsDefault;
		}
	}

	/// <summary>
	/// Used by HasVoiceProfile; the compare is ordinal and ignores case, so "abc" matches a
	/// VoiceName of "ABC", and a null name matches only a null VoiceName.
	/// </summary>
	private sealed class ExactNameFilter
	{
		internal bool MatchesName(VoiceProfile2 profile)
		{
			return string.Equals(profile.VoiceName, this.expectedName, StringComparison.OrdinalIgnoreCase);
		}

		public string expectedName;
	}

	/// <summary>
	/// Same test as ExactNameFilter: the alias is compared with VoiceName, not with any separate
	/// alias field.
	/// </summary>
	private sealed class AliasFilter
	{
		internal bool MatchesAlias(VoiceProfile2 profile)
		{
			return string.Equals(profile.VoiceName, this.expectedAlias, StringComparison.OrdinalIgnoreCase);
		}

		public string expectedAlias;
	}

	private sealed partial class KeyFilter
	{
		/// <summary>
		/// MatchesKey passes the enum name from Provider.ToString(), so a key of "google" matches a
		/// profile whose Provider is VoiceType.Google.
		/// </summary>
		internal static bool TextEquals(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}

		/// <summary>
		/// The key is the engine's, as the engines are keyed: every voice of that engine matches.
		/// </summary>
		internal bool MatchesKey(VoiceProfile2 profile)
		{
			return KeyFilter.TextEquals(profile.Provider.ToString(), this.expectedKey, StringComparison.OrdinalIgnoreCase);
		}

		public string expectedKey;
	}

	/// <summary>
	/// SetDefaultVoices uses this to mark every profile whose VoiceName equals targetName, not just
	/// the first.
	/// </summary>
	private sealed class VoiceNameMatcher
	{
		internal bool Matches(VoiceProfile2 profile)
		{
			return VoiceNameMatcher.EqualsIgnoreCase(profile.VoiceName, this.targetName, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool EqualsIgnoreCase(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}

		public string targetName;
	}

	/// <summary>
	/// The argument order is the reverse of VoiceNameMatcher's, which makes no difference to an
	/// equality test.
	/// </summary>
	private sealed class VoiceIdMatcher
	{
		internal bool Matches(VoiceProfile2 profile)
		{
			return VoiceIdMatcher.EqualsIgnoreCase(this.targetId, profile.VoiceName, StringComparison.OrdinalIgnoreCase);
		}

		internal static bool EqualsIgnoreCase(string left, string right, StringComparison comparison)
		{
			return string.Equals(left, right, comparison);
		}

		public string targetId;
	}

	/// <summary>
	/// Carries the Acapela connect across two awaits. State 0 waits on IsAvailableAsync and 1 on
	/// LoadVoiceProfilesAsync; -1 means running and -2 finished. The awaiter fields keep the
	/// pending awaiter while the machine is suspended.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct AcapelaVoiceLoaderStateMachine : IAsyncStateMachine
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int currentState = this.state;
			VoiceManager manager = this.owner;
			bool result;
			try
			{
				// Skipped when resuming after the reload, so the duplicate check and registration
				// run once.
				if (currentState != 1)
				{
					TaskAwaiter<bool> availableAwaiter;
					if (currentState != 0)
					{
						if (manager.engines.ContainsKey(Speaker.Enums.VoiceType.AcapelaCloud))
						{
							throw new UnknownVoiceException(Speaker.Enums.VoiceType.AcapelaCloud);
						}
						this.acapelaClient = new CloudSpeaker(this.login, this.password);
						availableAwaiter = this.acapelaClient.IsAvailableAsync().GetAwaiter();
						// If the check is still pending, the state and awaiter are saved and
						// MoveNext returns. The builder calls it again on completion, and the else
						// branch below restores the awaiter.
						if (!availableAwaiter.IsCompleted)
						{
							this.state = currentState = 0;
							this.boolAwaiter = availableAwaiter;
							this.builder.AwaitUnsafeOnCompleted(ref availableAwaiter, ref this);
							return;
						}
					}
					else
					{
						availableAwaiter = this.boolAwaiter;
						this.boolAwaiter = default(TaskAwaiter<bool>);
						this.state = currentState = -1;
					}
					// The bool is discarded; only an exception matters here, and it skips
					// registration and fails the task through the outer catch.
					availableAwaiter.GetResult();
					this.acapelaClient.VoiceChanged += manager.OnSpeakingStarted;
					this.acapelaClient.VoiceStopped += manager.OnSpeakingStopped;
					manager.engines.Add(Speaker.Enums.VoiceType.AcapelaCloud, this.acapelaClient);
				}
				try
				{
					TaskAwaiter refreshAwaiter;
					if (currentState != 1)
					{
						refreshAwaiter = AcapelaVoiceLoaderStateMachine.GetTaskAwaiter(manager.LoadVoiceProfilesAsync());
						if (!refreshAwaiter.IsCompleted)
						{
							this.state = currentState = 1;
							this.voidAwaiter = refreshAwaiter;
							this.builder.AwaitUnsafeOnCompleted(ref refreshAwaiter, ref this);
							return;
						}
					}
					else
					{
						refreshAwaiter = this.voidAwaiter;
						this.voidAwaiter = default(TaskAwaiter);
						this.state = currentState = -1;
					}
					refreshAwaiter.GetResult();
					result = true;
				}
				catch (Exception ex)
				{
					// A failed reload is caught here. The entry and both handlers are removed so a
					// later connect can retry, and the task completes with false.
					AcapelaVoiceLoaderStateMachine.LogError(ex, Module.o<string>(-642334665));
					manager.engines.Remove(Speaker.Enums.VoiceType.AcapelaCloud);
					this.acapelaClient.VoiceChanged -= manager.OnSpeakingStarted;
					this.acapelaClient.VoiceStopped -= manager.OnSpeakingStopped;
					result = false;
				}
			}
			catch (Exception exception)
			{
				// -2 marks the machine finished, and the client reference is cleared on both the
				// failure and success paths.
				this.state = -2;
				this.acapelaClient = null;
				this.builder.SetException(exception);
				return;
			}
			this.state = -2;
			this.acapelaClient = null;
			this.builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			this.builder.SetStateMachine(stateMachine);
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}

		internal static void LogError(Exception exception, string message)
		{
			Serilog.Log.Error(exception, message);
		}

		public int state;

		public AsyncTaskMethodBuilder<bool> builder;

		public VoiceManager owner;

		public string login;

		public string password;

		private CloudSpeaker acapelaClient;

		private TaskAwaiter<bool> boolAwaiter;

		private TaskAwaiter voidAwaiter;
	}

	/// <summary>
	/// Needs only one await, so state 0 means waiting on the reload and the single awaiter field
	/// holds it while suspended.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct AmazonVoiceLoaderStateMachine : IAsyncStateMachine
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IAsyncStateMachine.MoveNext()
		{
			int currentState = this.state;
			VoiceManager manager = this.owner;
			bool result;
			try
			{
				if (currentState != 0)
				{
					if (manager.engines.ContainsKey(Speaker.Enums.VoiceType.AmazonPolly))
					{
						throw new UnknownVoiceException(Speaker.Enums.VoiceType.AmazonPolly);
					}
					// If the constructor throws, engines is still unchanged and the returned task
					// fails.
					this.pollyClient = new PollyVoiceProvider(this.accessKey, this.secretKey);
					this.pollyClient.VoiceChanged += manager.OnSpeakingStarted;
					this.pollyClient.VoiceStopped += manager.OnSpeakingStopped;
					manager.engines.Add(Speaker.Enums.VoiceType.AmazonPolly, this.pollyClient);
				}
				try
				{
					TaskAwaiter refreshAwaiter;
					if (currentState != 0)
					{
						refreshAwaiter = AmazonVoiceLoaderStateMachine.GetTaskAwaiter(manager.LoadVoiceProfilesAsync());
						if (!refreshAwaiter.IsCompleted)
						{
							this.state = currentState = 0;
							this.awaiter = refreshAwaiter;
							this.builder.AwaitUnsafeOnCompleted(ref refreshAwaiter, ref this);
							return;
						}
					}
					else
					{
						refreshAwaiter = this.awaiter;
						this.awaiter = default(TaskAwaiter);
						this.state = currentState = -1;
					}
					refreshAwaiter.GetResult();
					result = true;
				}
				catch (AmazonPollyException ex)
				{
					AmazonVoiceLoaderStateMachine.LogError(ex, Module.o<string>(1426063077));
					// Only AmazonPollyException is undone here; any other reload error reaches the
					// outer catch and fails the task.
					manager.engines.Remove(Speaker.Enums.VoiceType.AmazonPolly);
					this.pollyClient.VoiceChanged -= manager.OnSpeakingStarted;
					this.pollyClient.VoiceStopped -= manager.OnSpeakingStopped;
					result = false;
				}
			}
			catch (Exception exception)
			{
				this.state = -2;
				this.pollyClient = null;
				this.builder.SetException(exception);
				return;
			}
			this.state = -2;
			this.pollyClient = null;
			this.builder.SetResult(result);
		}

		[DebuggerHidden]
		void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
		{
			this.builder.SetStateMachine(stateMachine);
		}

		internal static TaskAwaiter GetTaskAwaiter(Task task)
		{
			return task.GetAwaiter();
		}

		internal static void LogError(Exception exception, string message)
		{
			Serilog.Log.Error(exception, message);
		}

		public int state;

		public AsyncTaskMethodBuilder<bool> builder;

		public VoiceManager owner;

		public string accessKey;

		public string secretKey;

		private PollyVoiceProvider pollyClient;

		private TaskAwaiter awaiter;
	}
}
