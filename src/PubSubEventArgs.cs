/*
 * Event-argument classes that each wrap one parsed PubSub data object in a single property, named
 * for JSON with a JsonProperty attribute. Every class has two constructors: a parameterless one,
 * which leaves the property null so Json.NET can create the object and fill it, and one that takes
 * the data. The prediction-based classes do not keep the object they receive; they copy only its
 * Prediction or CurrentPrediction.
 */
using System;
using Newtonsoft.Json;

/// <summary>
/// The arguments of PubSub events that ProcessEvent raises.
/// </summary>
public class TypedMessageEventArgs : EventArgs
{
    /// <summary>
    /// Json.NET reads and writes this property under the "message" key, not under the C# name.
    /// </summary>
    [JsonProperty("message")]
    public TypedMessageData Message { get; set; }

    /// <summary>
    /// Leaves Message null until it is set or filled by deserialization.
    /// </summary>
    public TypedMessageEventArgs()
    {
    }

    public TypedMessageEventArgs(TypedMessageData message)
    {
        Message = message;
    }
}

public class ReplyEventArgs : EventArgs
{
    [JsonProperty("reply")]
    public ReplyMessageData Reply { get; set; }

    public ReplyEventArgs()
    {
    }

    public ReplyEventArgs(ReplyMessageData reply)
    {
        Reply = reply;
    }
}

public class DonationProgressEventArgs : EventArgs
{
    [JsonProperty("donation")]
    public DonationInfo Donation { get; set; }

    public DonationProgressEventArgs()
    {
    }

    public DonationProgressEventArgs(DonationInfo donation)
    {
        Donation = donation;
    }
}

public class DonationGoalEventArgs : EventArgs
{
    [JsonProperty("donation")]
    public DonationInfo Donation { get; set; }

    public DonationGoalEventArgs()
    {
    }

    public DonationGoalEventArgs(DonationInfo donation)
    {
        Donation = donation;
    }
}

public class FileEventArgs : EventArgs
{
    [JsonProperty("file")]
    public FileMessageData File { get; set; }

    public FileEventArgs()
    {
    }

    public FileEventArgs(FileMessageData file)
    {
        File = file;
    }
}

public class ContactEventArgs : EventArgs
{
    [JsonProperty("contact")]
    public ContactMessageData Contact { get; set; }

    public ContactEventArgs()
    {
    }

    public ContactEventArgs(ContactMessageData contact)
    {
        Contact = contact;
    }
}

public class ReactionEventArgs : EventArgs
{
    [JsonProperty("reaction")]
    public ReactionMessageData Reaction { get; set; }

    public ReactionEventArgs()
    {
    }

    public ReactionEventArgs(ReactionMessageData reaction)
    {
        Reaction = reaction;
    }
}

public class RewardNotificationEventArgs : EventArgs
{
    [JsonProperty("message")]
    public RewardUpdateMessage Message { get; set; }

    public RewardNotificationEventArgs()
    {
    }

    public RewardNotificationEventArgs(RewardUpdateMessage message)
    {
        Message = message;
    }
}

public class RewardRemovedEventArgs : EventArgs
{
    [JsonProperty("message")]
    public RewardUpdateMessage Message { get; set; }

    public RewardRemovedEventArgs()
    {
    }

    public RewardRemovedEventArgs(RewardUpdateMessage message)
    {
        Message = message;
    }
}

/// <summary>
/// Unlike the other classes here, this derives from CampaignSnapshot rather than EventArgs, and
/// both constructors pass straight through to the base.
/// </summary>
public class CampaignSnapshotArgs : CampaignSnapshot
{
    public CampaignSnapshotArgs()
    {
    }

    public CampaignSnapshotArgs(RewardUpdateMessage message, bool isTest)
        : base(message, isTest)
    {
    }
}

public class PredictionEventArgs : EventArgs
{
    [JsonProperty("prediction")]
    public Prediction Prediction { get; set; }

    public PredictionEventArgs()
    {
    }

    /// <summary>
    /// Keeps only response.Prediction and drops ActionName. A null response throws
    /// NullReferenceException, and a message without "data" gives a null Prediction.
    /// </summary>
    public PredictionEventArgs(DeleteMessageData response)
    {
        Prediction = response.Prediction;
    }
}

/// <summary>
/// Same content as PredictionEventArgs, but a separate type, so it can be told apart from
/// ActionTerminatedEvent, which is built the same way.
/// </summary>
public class ActionUpdatedEvent : PredictionEventArgs
{
    public ActionUpdatedEvent()
    {
    }

    public ActionUpdatedEvent(DeleteMessageData response) : base(response)
    {
    }
}

public class ActionTerminatedEvent : PredictionEventArgs
{
    public ActionTerminatedEvent()
    {
    }

    public ActionTerminatedEvent(DeleteMessageData response) : base(response)
    {
    }
}

public class ChannelStateCreatedArgs : EventArgs
{
    [JsonProperty("prediction")]
    public Prediction Prediction { get; set; }

    public ChannelStateCreatedArgs()
    {
    }

    /// <summary>
    /// Copies state.CurrentPrediction when the object is built, so later changes to state are not
    /// seen. A null state throws.
    /// </summary>
    public ChannelStateCreatedArgs(ChannelState state)
    {
        Prediction = state.CurrentPrediction;
    }
}

public class ChannelStateActiveArgs : EventArgs
{
    [JsonProperty("prediction")]
    public Prediction Prediction { get; set; }

    public ChannelStateActiveArgs()
    {
    }

    public ChannelStateActiveArgs(ChannelState state)
    {
        Prediction = state.CurrentPrediction;
    }
}

/// <summary>
/// PubSubClient declares its lockedHandler, resolvePendingHandler and resolvedHandler fields with
/// this one type, so the argument alone does not show which of those states was reached.
/// </summary>
public class ChannelStateChangedArgs : EventArgs
{
    [JsonProperty("prediction")]
    public Prediction Prediction { get; set; }

    public ChannelStateChangedArgs()
    {
    }

    public ChannelStateChangedArgs(ChannelState state)
    {
        Prediction = state.CurrentPrediction;
    }
}

/// <summary>
/// Shared in the same way by the cancelPendingHandler and canceledHandler fields.
/// </summary>
public class ChannelStateCancelArgs : EventArgs
{
    [JsonProperty("prediction")]
    public Prediction Prediction { get; set; }

    public ChannelStateCancelArgs()
    {
    }

    public ChannelStateCancelArgs(ChannelState state)
    {
        Prediction = state.CurrentPrediction;
    }
}
