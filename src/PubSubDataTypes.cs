using System;
using Newtonsoft.Json;

public class RewardRedemptionEventArgs : EventArgs
{
	public RewardRedemptionEventArgs()
	{
	}

	public RewardRedemptionEventArgs(PubSubMessage message)
	{
		RedemptionId = message.Data.Redemption.Id;

		RedeemedAt = message.Data.Redemption.RedeemedAt;

		UserId = GetUserId(message.Data.Redemption.User);

		UserName = GetUserName(message.Data.Redemption.User);

		DisplayName = GetDisplayName(message.Data.Redemption.User);

		ChannelId = message.Data.Redemption.ChannelId;

		Cost = message.Data.Redemption.Reward.BitRewardPrice;

		RewardId = message.Data.Redemption.Reward.Id;

		Title = message.Data.Redemption.Reward.Title;

		Prompt = message.Data.Redemption.Reward.Prompt;

		InputRequired = message.Data.Redemption.Reward.IncludeUserInput;

		UserInput = message.Data.Redemption.UserInput;

		BackgroundColor = message.Data.Redemption.Reward.BackgroundColor;

		IsEnabled = message.Data.Redemption.Reward.Enabled;

		IsPaused = message.Data.Redemption.Reward.Paused;

		SubscribersOnly = message.Data.Redemption.Reward.SubscriptionRequired;

		GlobalCooldown = message.Data.Redemption.Reward.GlobalCooldownRequired == null ? 0 : message.Data.Redemption.Reward.GlobalCooldownRequired.Duration;
	}

	/// <summary>
	/// ID of the redemption.
	/// </summary>
	[JsonProperty("id")]
	public String RedemptionId { set; get; }

	/// <summary>
	/// Returns DateTime representing the date and time the points were redeemed.
	/// </summary>
	[JsonProperty("dateTime")]
	public DateTime RedeemedAt { set; get; }

	/// <summary>
	/// Returns the ID string of the user that redeemed the reward.
	/// </summary>
	[JsonProperty("userId")]
	public string UserId { set; get; }

	/// <summary>
	/// Returns the login name of the user.
	/// </summary>
	[JsonProperty("userName")]
	public string UserName { set; get; }

	/// <summary>
	/// Returns the display name of the user.
	/// </summary>
	[JsonProperty("displayName")]
	public string DisplayName { set; get; }

	/// <summary>
	/// Returns the ID string of the channel affected by the reward.
	/// </summary>
	[JsonProperty("channelId")]
	public string ChannelId { set; get; }

	/// <summary>
	/// Returns the amount of points that the viewer spent to redeem the reward.
	/// </summary>
	[JsonProperty("cost")]
	public int Cost { set; get; }

	/// <summary>
	/// Returns the ID string of the reward.
	/// </summary>
	[JsonProperty("rewardId")]
	public string RewardId { set; get; }

	/// <summary>
	/// Returns the title of the reward.
	/// </summary>
	[JsonProperty("title")]
	public string Title { set; get; }

	/// <summary>
	/// Returns the custom prompt text that was to be shown to the viewer when redeeming the reward.
	/// </summary>
	[JsonProperty("prompt")]
	public string Prompt { set; get; }

	/// <summary>
	/// Returns true if the viewer was expected to provide input when redeeming the reward.
	/// </summary>
	[JsonProperty("inputRequired")]
	public bool InputRequired { set; get; }

	/// <summary>
	/// Returns the input the viewer provided when redeeming the reward.
	/// </summary>
	[JsonProperty("userInput")]
	public string UserInput { set; get; }

	/// <summary>
	/// Returns the custom background color for the reward.
	/// </summary>
	[JsonProperty("backgroundColor")]
	public string BackgroundColor { set; get; }

	/// <summary>
	/// Returns if the reward is enabled. If set to false, viewers cannot redeem the reward.
	/// </summary>
	[JsonProperty("enabled")]
	public bool IsEnabled { set; get; }

	/// <summary>
	/// Returns if the reward is enabled but paused. If the reward is paused, viewers cannot redeem it until the paused field changes to false.
	/// </summary>
	[JsonProperty("paused")]
	public bool IsPaused { set; get; }

	/// <summary>
	/// Returns if the reward only allows subscribers to redeem it.
	/// </summary>
	[JsonProperty("subOnly")]
	public bool SubscribersOnly { set; get; }

	/// <summary>
	/// Returns the amount of seconds a viewer needs to wait to be able to redeem the reward again. A value of 0 indicates that the cooldown setting is turned off.
	/// </summary>
	[JsonProperty("globalCooldown")]
	public int GlobalCooldown { set; get; }

	internal static string GetUserId(Common.User user)
	{
		return user.Id;
	}

	internal static string GetUserName(Common.User user)
	{
		return user.Login;
	}

	internal static string GetDisplayName(Common.User user)
	{
		return user.DisplayName;
	}
}

public class RewardUpdateEventArgs : EventArgs
{
	public RewardUpdateEventArgs()
	{
	}

	public RewardUpdateEventArgs(RewardUpdateMessage message)
	{
		UpdatedAt = message.Data.Timestamp;

		ChannelId = message.Data.UpdatedReward.ChannelId;

		Cost = message.Data.UpdatedReward.BitRewardPrice;

		RewardId = message.Data.UpdatedReward.Id;

		Title = message.Data.UpdatedReward.Title;

		Prompt = message.Data.UpdatedReward.Prompt;

		InputRequired = message.Data.UpdatedReward.IncludeUserInput;

		BackgroundColor = message.Data.UpdatedReward.BackgroundColor;

		IsEnabled = message.Data.UpdatedReward.Enabled;

		IsPaused = message.Data.UpdatedReward.Paused;

		SubOnly = message.Data.UpdatedReward.SubscriptionRequired;

		GlobalCooldown = message.Data.UpdatedReward.GlobalCooldownRequired == null ? 0 : message.Data.UpdatedReward.GlobalCooldownRequired.Duration;
	}
	/// <summary>
	/// Returns DateTime representing the date and time the reward was updated.
	/// </summary>
	[JsonProperty("dateTime")]
	public DateTime UpdatedAt { set; get; }

	/// <summary>
	/// Returns the ID string of the channel affected by the reward.
	/// </summary>
	[JsonProperty("channelId")]
	public string ChannelId { set; get; }

	/// <summary>
	/// Returns the amount of points needed to redeem the reward.
	/// </summary>
	[JsonProperty("cost")]
	public int Cost { set; get; }

	/// <summary>
	/// Returns the ID string of the reward.
	/// </summary>
	[JsonProperty("rewardId")]
	public string RewardId { set; get; }

	/// <summary>
	/// Returns the title of the reward.
	/// </summary>
	[JsonProperty("title")]
	public string Title { set; get; }

	/// <summary>
	/// Returns the custom prompt text that is shown to the viewer when redeeming the reward.
	/// </summary>
	[JsonProperty("prompt")]
	public string Prompt { set; get; }

	/// <summary>
	/// Returns true if the viewer is expected to provide input when redeeming the reward.
	/// </summary>
	[JsonProperty("inputRequired")]
	public bool InputRequired { set; get; }

	/// <summary>
	/// Returns the custom background color for the reward.
	/// </summary>
	[JsonProperty("backgroundColor")]
	public string BackgroundColor { set; get; }

	/// <summary>
	/// Returns if the reward is enabled. If set to false, viewers cannot redeem the reward.
	/// </summary>
	[JsonProperty("enabled")]
	public bool IsEnabled { set; get; }

	/// <summary>
	/// Returns if the reward is enabled but paused. If the reward is paused, viewers cannot redeem it until the paused field changes to false.
	/// </summary>
	[JsonProperty("paused")]
	public bool IsPaused { set; get; }

	/// <summary>
	/// Returns if the reward only allows subscribers to redeem it.
	/// </summary>
	[JsonProperty("subOnly")]
	public bool SubOnly { set; get; }

	/// <summary>
	/// Returns the amount of seconds a viewer needs to wait to be able to redeem the reward again. A value of 0 indicates that the cooldown setting is turned off.
	/// </summary>
	[JsonProperty("globalCooldown")]
	public int GlobalCooldown { set; get; }
}
