/*
 * Event data for a moderation action, filled either by JSON deserialization or from a
 * ModerationMessage. The message constructor copies the shared properties. It then reads the
 * positional Arguments list into a display name, duration and reason, chosen by the lowercased
 * action and the argument count. Any field that no branch fills keeps its default value.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class ModerationEventArgs : EventArgs
{
	private string _ChannelId;
	private string _TargetUserId;
	private string _TargetUserLogin;
	private DateTime? _CreatedAt;
	private string _CreatedByUserId;
	private string _CreatedBy;
	private string _ModerationAction;
	private List<string> _Args;
	private string _Type;
	private long _Duration;
	private string _Reason;

	/// <summary>
	/// A public field rather than a property; the message constructor fills it from the first
	/// argument.
	/// </summary>
	[JsonProperty("target_user_display")]
	public string TargetUserDisplay;

	[JsonProperty("channel_id")]
	public string ChannelId
	{
		get { return _ChannelId; }
		set { _ChannelId = value; }
	}

	[JsonProperty("target_user_id")]
	public string TargetUserId
	{
		get { return _TargetUserId; }
		set { _TargetUserId = value; }
	}

	[JsonProperty("target_user_login")]
	public string TargetUserLogin
	{
		get { return _TargetUserLogin; }
		set { _TargetUserLogin = value; }
	}

	[JsonProperty("created_at")]
	public DateTime? CreatedAt
	{
		get { return _CreatedAt; }
		set { _CreatedAt = value; }
	}

	[JsonProperty("created_by_user_id")]
	public string CreatedByUserId
	{
		get { return _CreatedByUserId; }
		set { _CreatedByUserId = value; }
	}

	[JsonProperty("created_by")]
	public string CreatedBy
	{
		get { return _CreatedBy; }
		set { _CreatedBy = value; }
	}

	[JsonProperty("moderation_action")]
	public string ModerationAction
	{
		get { return _ModerationAction; }
		set { _ModerationAction = value; }
	}

	[JsonProperty("args")]
	public List<string> Args
	{
		get { return _Args; }
		set { _Args = value; }
	}

	[JsonProperty("type")]
	public string Type
	{
		get { return _Type; }
		set { _Type = value; }
	}

	[JsonProperty("duration")]
	public long Duration
	{
		get { return _Duration; }
		set { _Duration = value; }
	}

	[JsonProperty("reason")]
	public string Reason
	{
		get { return _Reason; }
		set { _Reason = value; }
	}

	public ModerationEventArgs()
	{
	}

	public ModerationEventArgs(ModerationMessage message)
	{
		ChannelId = message.ModerationActionProperties.ChannelId;
		TargetUserId = message.ModerationActionProperties.TargetUserId;
		TargetUserLogin = message.ModerationActionProperties.TargetUserLogin;
		CreatedAt = message.ModerationActionProperties.CreatedAt;
		CreatedByUserId = message.ModerationActionProperties.CreatedByUserId;
		CreatedBy = message.ModerationActionProperties.CreatedBy;
		ModerationAction = message.ModerationActionProperties.ModerationAction;
		Type = message.ModerationActionProperties.Type;
		// Without an action, argument parsing is skipped, and TargetUserDisplay, Duration and
		// Reason stay null and 0.
		if (IsEmpty(message.ModerationActionProperties.ModerationAction)) return;
		// Lowercased with the invariant culture so that, for example, VIP and vip take the same
		// branch.
		string action = ToLowerText(message.ModerationActionProperties.ModerationAction);
		if (AreEqual(action, ""))
		{
			// Exactly three arguments are read in order as display name, duration and reason; any
			// other count leaves those fields unset. For example, ["name", "600", "spam"] gives a
			// Duration of 600.
			if (message.ModerationActionProperties.Arguments.Count == 3)
			{
				TargetUserDisplay = message.ModerationActionProperties.Arguments[0];
				Duration = ParseDuration(message.ModerationActionProperties.Arguments[1]);
				Reason = message.ModerationActionProperties.Arguments[2];
			}
		}
		else if (AreEqual(action, ""))
		{
			// Exactly two arguments are read as display name and reason, and Duration stays 0.
			if (message.ModerationActionProperties.Arguments.Count == 2)
			{
				TargetUserDisplay = message.ModerationActionProperties.Arguments[0];
				Reason = message.ModerationActionProperties.Arguments[1];
			}
		}
		else if (AreEqual(action, "vip") || AreEqual(action, "unvip"))
		{
			// vip and unvip carry only the target's display name, as their single argument.
			if (message.ModerationActionProperties.Arguments.Count == 1)
			{
				TargetUserDisplay = message.ModerationActionProperties.Arguments[0];
			}
		}
	}

	internal static bool IsEmpty(string value)
	{
		return string.IsNullOrEmpty(value);
	}

	internal static string ToLowerText(string value)
	{
		// Throws on null, which the IsEmpty check before the call rules out.
		return value.ToLowerInvariant();
	}

	internal static bool AreEqual(string left, string right)
	{
		// An ordinal, case-sensitive comparison, which is why the action is lowercased first.
		return left == right;
	}

	internal static long ParseDuration(string value)
	{
		// A null value gives 0, non-numeric text throws FormatException, and a value beyond the
		// long range throws OverflowException.
		return Convert.ToInt64(value);
	}
}
