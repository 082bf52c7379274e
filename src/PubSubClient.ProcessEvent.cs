/*
 * Dispatches one received socket message by reading a lower-cased type field from its JSON
 * payload. Depending on that type, it completes a pending result, closes the socket, marks the
 * client as listening and raises the opened notification, or, for message payloads, wraps the
 * nested token in a ChannelMessage and routes it by lower-cased topic to one of many handler
 * delegates. Handlers are invoked synchronously on the calling thread, and a null handler is
 * skipped. Level fields, _currentListener and Listeners persist between calls: one topic builds
 * them up over several messages and clears them when its closing state arrives.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Allows access to Twitch's PubSub service
/// </summary>
public partial class PubSubClient
{
    /// <summary>
    /// Handles the incoming socket message
    /// </summary>
    /// <param name="message">The received socket message</param>
    private void ProcessEvent(ChannelMessage message)
    {
        // The stopwatch times the whole dispatch, including every handler it invokes, so slow
        // subscribers show up in the verbose timing log at the end.
        var stopwatch = Stopwatch.StartNew();
        var receiveTime = DateTime.UtcNow;

        // The first logged figure is the delay between the message's Timestamp and the local UTC
        // receive time. For example, a timestamp of 12:00:00.000 received at 12:00:00.250 logs 250
        // ms. The payload is serialized on one line without indentation.
        Log.Verbose(string.Format(Module.p<string>(1074265653), (receiveTime - message.Timestamp).TotalMilliseconds,
            message.Payload.ToString(Formatting.None)));

        // The null-conditional chain yields null instead of throwing when the type token is
        // missing. The value is lower-cased, so the ordinal == comparisons below only match
        // lower-case constants.
        var type = message.Payload.SelectToken(Module.q<string>(-473503754))?.ToString()?.ToLowerInvariant();

        if (type == Module.q<string>(1973426000))
        {
            // Without a pending source there is nothing to complete, so the message is only logged
            // at debug level.
            if (pongSource != null)
            {
                pongSource.SetResult(true);
            }
            else
            {
                Log.Debug(Module.o<string>(-1897348785));
            }
        }
        else if (type == Module.o<string>(-922903074))
        {
            Log.Debug(Module.q<string>(1752070010));
            // This message type ends the connection without raising any other event.
            CloseSocket();
        }
        else if (type == Module.s<string>(-232271132))
        {
            var error = message.Payload.SelectToken(Module.p<string>(584185417)).Value<string>();
            var nonce = message.Payload.SelectToken(Module.s<string>(-1880959114)).Value<string>();

            // Both conditions must hold. The nonce must match the constant ignoring case (the
            // extra ToLower does not change the outcome), and the error must be null or empty. A
            // reply that carries any error text leaves isListening unchanged.
            if (string.Equals(nonce.ToLower(), Module.r<string>(801851742), StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrEmpty(error))
            {
                // The flag is set before OnOpened so that anything OnOpened triggers already sees
                // the client as listening.
                isListening = true;
                OnOpened();
            }
        }
        else if (type == Module.p<string>(597830633))
        {
            // hasExtra is read from the outer payload before descending into the nested message,
            // and it is passed to several of the reward and campaign argument types below.
            var hasExtra = message.Payload.ContainsKey(Module.s<string>(-2008179247));
            // global:: forces the top-level ChannelMessage type, whatever other type of that name
            // is in scope. It is built from a nested token of the payload, not from the whole
            // payload.
            var channelMessage =
                new global::ChannelMessage(message.Payload.SelectToken(Module.p<string>(-2145254167)));
            // The topic is lower-cased and tested against each constant in turn, and the first
            // match wins. A topic that matches none raises nothing and only reaches the timing
            // log.
            var topic = channelMessage.Topic.ToLower();
            var data = channelMessage.MessageData;

            if (topic == Module.r<string>(1233495885))
            {
                var typedMessage = data as TypedMessageData;
                // Typed messages whose MessageType is not this constant are dropped without
                // logging.
                if (typedMessage.MessageType == Module.p<string>(420901841))
                {
                    typedMessageHandler?.Invoke(this, new TypedMessageEventArgs(typedMessage));
                }
            }
            else if (topic == Module.p<string>(-600136902))
            {
                var moderation = data as ModerationMessage;
                // Unknown kinds log the type name and the nested payload, ModeratorAdded raises
                // nothing, and any kind not listed here falls out of the switch silently.
                switch (moderation.Kind)
                {
                    case ModerationEventKind.Unknown:
                        Log.Debug(Module.p<string>(468545343) + moderation.TypeName);
                        Log.Debug(string.Format(Module.q<string>(-772049366),
                            message.Payload.SelectToken(Module.q<string>(-1669487190))
                                ?.SelectToken(Module.p<string>(597830633))));
                        break;
                    case ModerationEventKind.VipAdded:
                        warningHandler?.Invoke(this, new ModerationWarningEvent(moderation));
                        break;
                    case ModerationEventKind.ModeratorAdded:
                        break;
                    case ModerationEventKind.ModerationAction:
                    {
                        // The action is lower-cased and matched against five constants, each
                        // mapped to its own handler and argument type. Any other action raises
                        // nothing.
                        var action = moderation.ModerationActionProperties.ModerationAction.ToLower();
                        if (action == Module.p<string>(5698162))
                        {
                            timeoutHandler?.Invoke(this, new ModerationTimeoutEvent(moderation));
                        }
                        else if (action == Module.p<string>(1006269081))
                        {
                            banHandler?.Invoke(this, new ModerationBanEvent(moderation));
                        }
                        else if (action == Module.p<string>(1298952701))
                        {
                            unbanHandler?.Invoke(this, new ModerationUnbanEvent(moderation));
                        }
                        else if (action == Module.o<string>(1818036844))
                        {
                            deleteHandler?.Invoke(this, new ModerationDeleteEvent(moderation));
                        }
                        else if (action == Module.r<string>(596377722))
                        {
                            modHandler?.Invoke(this, new ModerationModEvent(moderation));
                        }

                        break;
                    }
                    case ModerationEventKind.ChatChannelModeration:
                        // Channel moderation events are only logged with their type name and
                        // nested payload, and no handler is raised for them.
                        Log.Debug(Module.o<string>(1418531984) + moderation.TypeName);
                        Log.Debug(string.Format(Module.o<string>(1574872454),
                            message.Payload.SelectToken(Module.r<string>(-1258231097))
                                ?.SelectToken(Module.s<string>(1547257480))));
                        break;
                }
            }
            else if (topic == Module.s<string>(1827555222))
            {
                var reply = data as ReplyMessageData;
                var replyKind = reply.Kind;
                // Only Create raises the reply handler. Unknown is logged, and every other kind is
                // ignored.
                if (replyKind == CreateOrUpdateKind.Unknown)
                {
                    Log.Debug(Module.r<string>(162434012) + reply.KindName);
                    Log.Debug(string.Format(Module.s<string>(-401897976),
                        message.Payload.SelectToken(Module.s<string>(-1183835256))
                            ?.SelectToken(Module.s<string>(1547257480))));
                }
                else if (replyKind == CreateOrUpdateKind.Create)
                {
                    replyHandler?.Invoke(this, new ReplyEventArgs(reply));
                }
            }
            else if (topic == Module.p<string>(1571168497))
            {
                var donation = data as DonationInfo;
                var donationKind = donation.Kind;
                if (donationKind == DonationKind.Unknown)
                {
                    Log.Debug(Module.o<string>(445246477) + donation.TypeName);
                    Log.Debug(string.Format(Module.s<string>(-401897976),
                        message.Payload.SelectToken(Module.q<string>(-1669487190))
                            ?.SelectToken(Module.s<string>(1547257480))));
                }
                else if (donationKind == DonationKind.Donation)
                {
                    // Progress is reported while the total is strictly below the target. For
                    // example, total 40 with target 50 raises the progress handler, while 50 with
                    // target 50, or anything higher, raises the goal handler instead.
                    if (donation.DonationTotal < donation.GoalTarget)
                    {
                        donationProgressHandler?.Invoke(this, new DonationProgressEventArgs(donation));
                    }
                    else
                    {
                        donationGoalHandler?.Invoke(this, new DonationGoalEventArgs(donation));
                    }
                }
            }
            else if (topic == Module.o<string>(24325688))
            {
                // The data is passed through an as-cast, so a payload of another type reaches
                // FileEventArgs as null.
                fileHandler?.Invoke(this, new FileEventArgs(data as FileMessageData));
            }
            else if (topic == Module.r<string>(472944609))
            {
                var reward = data as RewardUpdateMessage;
                var rewardType = reward.TypeName;

                // Unlike topic and type, TypeName is not lower-cased here, so these comparisons
                // are case-sensitive.
                if (rewardType == Module.p<string>(1251251822))
                {
                    rewardUpdateHandler?.Invoke(this, new RewardUpdateEventArgs(reward));
                }
                else if (rewardType == Module.o<string>(1100677971))
                {
                    communityGoalUpdateHandler?.Invoke(this, new CommunityGoalUpdateArgs(reward, hasExtra));
                }
                else if (rewardType == Module.o<string>(-1521580262))
                {
                    communityGoalHandler?.Invoke(this, new CommunityGoalArgs(reward, hasExtra));

                    // After the community goal event, a second event goes to stoppedHandler when
                    // the redemption's reward kind matches the constant ignoring case.
                    // stoppedHandler is also used below with CommunityGoalSummaryArgs, so it
                    // receives two different argument types.
                    if (string.Equals(Module.r<string>(-1255931530), reward.Data.Redemption.Reward.Kind,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        stoppedHandler?.Invoke(this, new UserInfo(reward, hasExtra));
                    }
                }
                else if (rewardType == Module.o<string>(26646096))
                {
                    rewardNotificationHandler?.Invoke(this, new RewardNotificationEventArgs(reward));
                }
                else if (rewardType == Module.r<string>(-1580239529))
                {
                    rewardRemovedHandler?.Invoke(this, new RewardRemovedEventArgs(reward));
                }
                else if (rewardType == Module.r<string>(2115180707))
                {
                    // The goal status is lower-cased and mapped to one of four handlers. Statuses
                    // that match none of them raise nothing.
                    var goalStatus = reward.Data.CommunityGoal.Status.ToLower();
                    if (goalStatus == Module.q<string>(-1645459462))
                    {
                        partialCampaignHandler?.Invoke(this, new PartialCampaignSnapshot(reward, hasExtra));
                    }
                    else if (goalStatus == Module.o<string>(-1771705876))
                    {
                        fullCampaignHandler?.Invoke(this, new FullCampaignSnapshot(reward, hasExtra));
                    }
                    else if (goalStatus == Module.s<string>(-933015487))
                    {
                        campaignSnapshotHandler?.Invoke(this, new CampaignSnapshotArgs(reward, hasExtra));
                    }
                    else if (goalStatus == Module.s<string>(1739121303))
                    {
                        stoppedHandler?.Invoke(this, new CommunityGoalSummaryArgs(reward, hasExtra));
                    }
                }
                else if (rewardType != Module.o<string>(-422651846) &&
                         rewardType != Module.q<string>(1997453728) &&
                         rewardType != Module.p<string>(836048143) &&
                         rewardType != Module.q<string>(1270763219))
                {
                    Log.Debug(Module.o<string>(-1372201016) + reward.TypeName);
                    Log.Debug(string.Format(Module.s<string>(-401897976),
                        message.Payload.SelectToken(Module.q<string>(-1669487190))
                            ?.SelectToken(Module.q<string>(830604458))));
                }
            }
            else if (topic == Module.o<string>(1222840268))
            {
                var state = data as ContextState;
                var context = state.Context;
                var stateType = state.StateType;

                // The level state is built up over several messages. Most states copy the
                // context's level figures into the cached fields before raising an event, and one
                // state reports the cached totals and then resets them.
                if (stateType == Module.q<string>(-1448131200))
                {
                    _progressValue = context.Level.Progress.Value;
                    _levelGoal = context.Level.Goal;
                    _levelValue = context.Level.Value;
                    _progressTotal = context.Level.Progress.Total;
                    _levelRemaining = context.Level.Remaining;

                    // The event is built from the just-cached fields, so it carries the same
                    // values as the context.
                    levelProgressHandler?.Invoke(this,
                        new LevelProgress(_progressValue, _levelValue, _levelGoal, _progressTotal, _levelRemaining));
                }
                else if (stateType == Module.r<string>(2059213068))
                {
                    _progressValue = context.Level.Progress.Value;
                    _levelGoal = context.Level.Goal;
                    _levelValue = context.Level.Value;
                    _progressTotal = context.Level.Progress.Total;
                    _levelRemaining = context.Level.Remaining;

                    // This variant also reports Listeners.Count, the number of listeners collected
                    // since the last reset.
                    levelProgressHandler?.Invoke(this,
                        new LevelProgress2(context.Level.Progress.Value, Listeners.Count, _levelValue, _levelGoal,
                            _progressTotal, _levelRemaining));
                }
                else if (stateType == Module.p<string>(-2070377610))
                {
                    // The summary is raised before the reset so it carries the accumulated figures
                    // and the current listener. The cleared state below is what the next round of
                    // messages starts from.
                    levelProgressHandler?.Invoke(this,
                        new LevelStatus(_progressValue, _levelValue, _levelGoal, _progressTotal, _levelRemaining,
                            _currentListener, Listeners));

                    _progressValue = 0;
                    _levelGoal = 0;
                    _levelValue = 0;
                    _progressTotal = 0;
                    _levelRemaining = 0;
                    _currentListener = null;
                    // Clearing the list makes listener counts in later events restart from the
                    // listeners added after this point.
                    Listeners.Clear();
                }
                else if (stateType == Module.s<string>(-1464132998))
                {
                    // A fresh user is built from the context's id, login and display name. Whether
                    // an equal user is already in Listeners depends on the equality Common.User
                    // defines.
                    var listener = new Common.User
                    {
                        Id = context.UserId,
                        Login = context.UserLogin,
                        DisplayName = context.UserDisplayName
                    };

                    // Duplicates are skipped, so repeated messages from the same user leave
                    // Listeners.Count unchanged, as judged by that equality.
                    if (!Listeners.Contains(listener))
                    {
                        Listeners.Add(listener);
                    }

                    _progressValue = context.Level.Progress.Value;
                    _levelGoal = context.Level.Goal;
                    _levelValue = context.Level.Value;
                    _progressTotal = context.Level.Progress.Total;
                    _levelRemaining = context.Level.Remaining;

                    // The count is taken after the add. For example, the first user's message
                    // after a reset reports a count of 1, and a second distinct user's message
                    // reports 2.
                    levelProgressHandler?.Invoke(this,
                        new UserLevelProgress(context.UserId, context.UserLogin, context.UserDisplayName,
                            _progressValue, Listeners.Count, _levelValue, _levelGoal, _progressTotal,
                            _levelRemaining));
                }
                else if (stateType == Module.o<string>(2043265917))
                {
                    // The listener is added if absent and recorded as current, without raising an
                    // event. It is reported by the summary branch, which then clears it.
                    if (!Listeners.Contains(context.Listener))
                    {
                        Listeners.Add(context.Listener);
                    }

                    _currentListener = context.Listener;
                }
            }
            else if (topic == Module.s<string>(1309366449))
            {
                // The data is tried as LocationMessageData first and then as ContactMessageData.
                // If it is neither, nothing is raised.
                var location = data as LocationMessageData;
                if (location != null)
                {
                    countdownHandler?.Invoke(this, new CountdownEventArgs(location));
                }
                else
                {
                    var contact = data as ContactMessageData;
                    if (contact != null)
                    {
                        contactHandler?.Invoke(this, new ContactEventArgs(contact));
                    }
                }
            }
            else if (topic == Module.p<string>(-1695994825))
            {
                // The as-cast passes null into the event arguments if the data is not a
                // PubSubMessage.
                rewardRedemptionHandler?.Invoke(this, new RewardRedemptionEventArgs(data as PubSubMessage));
            }
            else if (topic == Module.p<string>(1986372176))
            {
                var channelState = data as ChannelState;
                // Unknown actions are logged along with the nested payload. Any action other than
                // Unknown, Created or Updated raises nothing.
                switch (channelState.Action)
                {
                    case ChannelEventKind.Unknown:
                        Log.Debug(string.Format(Module.o<string>(-703475021), channelState.Action));
                        Log.Debug(string.Format(Module.o<string>(1574872454),
                            message.Payload.SelectToken(Module.s<string>(-1183835256))
                                ?.SelectToken(Module.r<string>(745884103))));
                        break;
                    case ChannelEventKind.Created:
                        // A created state raises its handler only when its status is Active. Any
                        // other status is logged instead.
                        if (channelState.Status != ModerationStatus.Active)
                        {
                            Log.Debug(string.Format(Module.s<string>(239890433), channelState.Status));
                            Log.Debug(string.Format(Module.s<string>(-401897976),
                                message.Payload.SelectToken(Module.q<string>(-1669487190))
                                    ?.SelectToken(Module.s<string>(1547257480))));
                        }
                        else
                        {
                            channelStateCreatedHandler?.Invoke(this, new ChannelStateCreatedArgs(channelState));
                        }

                        break;
                    case ChannelEventKind.Updated:
                        // Each known status has its own handler. Locked, ResolvePending and
                        // Resolved share ChannelStateChangedArgs, CancelPending and Canceled share
                        // ChannelStateCancelArgs, and Unknown is only logged.
                        switch (channelState.Status)
                        {
                            case ModerationStatus.Unknown:
                                Log.Debug(string.Format(Module.p<string>(1496349317), channelState.Status));
                                Log.Debug(string.Format(Module.o<string>(1574872454),
                                    message.Payload.SelectToken(Module.o<string>(1474126086))
                                        ?.SelectToken(Module.r<string>(745884103))));
                                break;
                            case ModerationStatus.Active:
                                channelStateActiveHandler?.Invoke(this, new ChannelStateActiveArgs(channelState));
                                break;
                            case ModerationStatus.Locked:
                                lockedHandler?.Invoke(this, new ChannelStateChangedArgs(channelState));
                                break;
                            case ModerationStatus.ResolvePending:
                                resolvePendingHandler?.Invoke(this, new ChannelStateChangedArgs(channelState));
                                break;
                            case ModerationStatus.Resolved:
                                resolvedHandler?.Invoke(this, new ChannelStateChangedArgs(channelState));
                                break;
                            case ModerationStatus.CancelPending:
                                cancelPendingHandler?.Invoke(this, new ChannelStateCancelArgs(channelState));
                                break;
                            case ModerationStatus.Canceled:
                                canceledHandler?.Invoke(this, new ChannelStateCancelArgs(channelState));
                                break;
                        }

                        break;
                }
            }
            else if (topic == Module.o<string>(-1873612448))
            {
                pubSubMessageHandler?.Invoke(this, new ChatUser(data as ChatUserSource));
            }
            else if (topic == Module.o<string>(-724890950))
            {
                var actionData = data as DeleteMessageData;
                // Each action kind maps to exactly one handler. Kinds not listed fall out of the
                // switch without logging.
                switch (actionData.Action)
                {
                    case ActionKind.Unknown:
                        Log.Debug(Module.r<string>(1195924782) + actionData.ActionName);
                        Log.Debug(string.Format(Module.r<string>(-112805049),
                            message.Payload.SelectToken(Module.o<string>(1474126086))
                                ?.SelectToken(Module.q<string>(830604458))));
                        break;
                    case ActionKind.Create:
                        predictionProgressHandler?.Invoke(this, new PredictionProgressEvent(actionData));
                        break;
                    case ActionKind.Update:
                        actionUpdatedHandler?.Invoke(this, new ActionUpdatedEvent(actionData));
                        break;
                    case ActionKind.Terminate:
                        actionTerminatedHandler?.Invoke(this, new ActionTerminatedEvent(actionData));
                        break;
                    case ActionKind.Complete:
                        predictionEndedHandler?.Invoke(this, new PredictionEndedEvent(actionData));
                        break;
                    case ActionKind.Archive:
                        predictionLockedHandler?.Invoke(this, new PredictionLockedEvent(actionData));
                        break;
                }
            }
            else if (topic == Module.o<string>(2046746529))
            {
                var update = data as ChannelUpdate;
                // The event type is lower-cased before comparison. Any other event type is logged
                // with its raw, non-lower-cased name and the nested payload.
                var eventType = update.EventType.ToLower();
                if (eventType == Module.o<string>(-1148132147))
                {
                    // An update counts as a change when the game id differs or the status text
                    // differs ignoring case. For example, the same game with statuses "Live" and
                    // "live" is not a change, and no event is raised.
                    var changed = update.GameId != update.OldGameId ||
                                  !string.Equals(update.Status, update.OldStatus, StringComparison.OrdinalIgnoreCase);
                    if (changed)
                    {
                        channelStatusHandler?.Invoke(this, new ChannelStatusEventArgs(update));
                    }
                }
                else
                {
                    Log.Debug(Module.o<string>(-1947141867) + update.EventType);
                    Log.Debug(string.Format(Module.r<string>(-112805049),
                        message.Payload.SelectToken(Module.o<string>(1474126086))
                            ?.SelectToken(Module.p<string>(597830633))));
                }
            }
            else if (topic == Module.o<string>(148808393))
            {
                // Reaction and bits data are passed through as-casts without further checks.
                reactionHandler?.Invoke(this, new ReactionEventArgs(data as ReactionMessageData));
            }
            else if (topic == Module.s<string>(1407108609))
            {
                bitsHandler?.Invoke(this, new IndividualCheerEventArgs(data as BitsEnvelope));
            }
        }

        // The elapsed time covers parsing, state updates and all synchronous handler calls made
        // during this dispatch.
        stopwatch.Stop();
        Log.Verbose(string.Format(Module.r<string>(1846840347), stopwatch.Elapsed.TotalMilliseconds));
    }
}
