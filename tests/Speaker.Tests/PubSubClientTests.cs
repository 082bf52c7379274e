/*
 * PubSubSession wraps a PubSubClient connected to the fixture's WebSocket URL, posts frames to the
 * fixture's HTTP endpoint to be relayed to the client, and polls the frames the client sent. A
 * test records each event under a name in Events, emits frames, then calls Drain, which emits one
 * listen reply and waits for Heartbeat, so every earlier frame has been handled and the recorded
 * names can be compared as one ordered sequence. Frame, ListenReply and Message build the JSON,
 * with some member names and types taken from Module calls. PubSubClientTests then covers
 * listening, the events of each topic, malformed input, reconnect frames and the ping heartbeat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Speaker.Helpers;

/// <summary>A PubSub client connected to the stand-in socket, with what an operator does there.</summary>
public sealed class PubSubSession : IAsyncDisposable
{
    /// <summary>
    /// Every wait in the session and in the tests gives up after 10 s, so a missing event fails the
    /// test instead of hanging it.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// One static HttpClient serves every session's posts and polls.
    /// </summary>
    private static readonly HttpClient http = new HttpClient();
    private readonly string httpUrl;

    public PubSubClient Client { get; }
    /// <summary>
    /// Record appends under a lock on this list; Names and Args read it after Drain without taking
    /// the lock.
    /// </summary>
    public List<(string Name, object Args)> Events { get; } = new List<(string, object)>();

    private PubSubSession(ServicesFixture services, string url)
    {
        httpUrl = services.HttpUrl;
        Client = new PubSubClient { Url = url };
    }

    /// <summary>Connects and waits for the socket to open (Reconnecting).</summary>
    public static async Task<PubSubSession> Open(ServicesFixture services)
    {
        // The handler goes on Reconnecting before Connect runs, so an event raised during the
        // connect is not missed; the lambda adapts the handler to the event's delegate type.
        var session = new PubSubSession(services, services.WssUrl);
        await session.Next<EventArgs>(h => session.Client.Reconnecting += (s, e) => h(s, e),
            async () => Assert.True(await session.Client.Connect()));
        return session;
    }

    /// <summary>
    /// RunContinuationsAsynchronously keeps the awaiting test code off the thread that raised the
    /// event.
    /// </summary>
    public static TaskCompletionSource<T> Signal<T>() => new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Subscribes with add, runs act, and returns the first event's arguments.</summary>
    public async Task<T> Next<T>(Action<EventHandler<T>> add, Func<Task> act)
    {
        // The handler is added before act and is never removed; TrySetResult keeps the first event
        // and ignores later ones.
        var raised = Signal<T>();
        add((s, e) => raised.TrySetResult(e));
        await act();
        // WaitAsync throws TimeoutException once Timeout passes with no event.
        return await raised.Task.WaitAsync(Timeout);
    }

    /// <summary>
    /// Returns a handler that stores each event's arguments under name, in the order they arrive.
    /// </summary>
    public EventHandler<T> Record<T>(string name) => (s, e) =>
    {
        lock (Events)
        {
            Events.Add((name, e));
        }
    };

    public string[] Names() => Events.Select(e => e.Name).ToArray();

    /// <summary>
    /// Casts the arguments of the last event with that name; throws when there is none.
    /// </summary>
    public T Args<T>(string name) => (T)Events.Last(e => e.Name == name).Args;

    /// <summary>Posts a frame for the stand-in to relay to its clients.</summary>
    public async Task Emit(string frame)
    {
        // The reply's clients count must be at least 1, so a frame posted with no client connected
        // fails the test.
        var response = await http.PostAsync(httpUrl + "pubsub/emit", new StringContent(frame));
        Assert.True((int)JObject.Parse(await response.Content.ReadAsStringAsync())["clients"] >= 1);
    }

    /// <summary>
    /// Posts the frames one by one and awaits each, so they reach the client in the order given.
    /// </summary>
    public async Task Emit(params string[] frames)
    {
        foreach (var frame in frames)
        {
            await Emit(frame);
        }
    }

    /// <summary>Emits a listen reply and waits for it, so the frames emitted before it are processed.</summary>
    public async Task Drain()
    {
        var done = Signal<bool>();
        // The handler is removed afterwards so it does not stay on Heartbeat beside a test's own
        // counters.
        EventHandler handler = (s, e) => done.TrySetResult(true);
        Client.Heartbeat += handler;
        // The reply carries the Module.r nonce and an empty error, the only kind the listen test
        // shows raising Heartbeat.
        await Emit(ListenReply(Module.r<string>(801851742), ""));
        await done.Task.WaitAsync(Timeout);
        Client.Heartbeat -= handler;
    }

    /// <summary>The frame the client sent that holds text, as the stand-in saw it.</summary>
    public async Task<JObject> Received(string text)
    {
        // Polls every 50 ms until Timeout for the first sent frame containing text; the tests pass
        // unique GUIDs so the match is unambiguous.
        var until = DateTime.UtcNow + Timeout;
        while (DateTime.UtcNow < until)
        {
            var frames = JArray.Parse(await http.GetStringAsync(httpUrl + "pubsub/received"));
            var frame = frames.Select(f => (string)f).FirstOrDefault(f => f.Contains(text));
            if (frame != null)
            {
                return JObject.Parse(frame);
            }
            await Task.Delay(50);
        }
        throw new TimeoutException(text);
    }

    /// <summary>A frame whose type is the hidden token typeId, with more members.</summary>
    public static string Frame(string type, JObject members = null)
    {
        // A given members object is changed in place and its type member is set last, overwriting
        // any member of that name.
        var frame = members ?? new JObject();
        frame[Module.q<string>(-473503754)] = type;
        return frame.ToString(Formatting.None);
    }

    /// <summary>
    /// A listen reply holds the nonce and the error under member names from Module.s and Module.p.
    /// </summary>
    public static string ListenReply(string nonce, string error) => Frame(Module.s<string>(-232271132),
        new JObject { [Module.s<string>(-1880959114)] = nonce, [Module.p<string>(584185417)] = error });

    /// <summary>A MESSAGE frame on topic (a hidden token) for channel 1001, its message the JSON of message.</summary>
    public static string Message(string topic, object message, bool test = false)
    {
        // The topic gets the ".1001" channel suffix, and the message is serialized to a JSON
        // string inside the data object, so the client parses it twice.
        var members = new JObject
        {
            [Module.p<string>(-2145254167)] = new JObject { ["topic"] = topic + ".1001", ["message"] = JsonConvert.SerializeObject(message) }
        };
        // The flag adds one more member set to true; the community goal test shows it arriving as
        // IsTest.
        if (test)
        {
            members[Module.s<string>(-2008179247)] = true;
        }
        return Frame(Module.p<string>(597830633), members);
    }

    public ValueTask DisposeAsync()
    {
        // Closes the socket synchronously and returns a finished task.
        Client.CloseSocket();
        return ValueTask.CompletedTask;
    }
}

[Collection("services")]
public class PubSubClientTests
{
    private readonly ServicesFixture services;

    public PubSubClientTests(ServicesFixture services)
    {
        this.services = services;
    }

    [Fact]
    public async Task ListensToTheTopicsWithTheTokenSendsAndCloses()
    {
        // Open has already connected; the three topics are added for channel 1001 and Connect is
        // called again before BuildPayload sends the LISTEN frame.
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.AddBitsTopic("1001");
        client.AddValue("1001");
        client.AddDebugLine("1001");
        Assert.True(await client.Connect());
        // A fresh GUID lets Received find this LISTEN among every frame the fixture has seen.
        var token = Guid.NewGuid().ToString("N");
        client.BuildPayload(token);

        var listen = await session.Received(token);
        Assert.Equal("LISTEN", (string)listen["type"]);
        // The topics are expected in the order they were added, each with the channel suffix.
        Assert.Equal(new[] { "channel-bits-events-v1.1001", "channel-points-channel-v1.1001", "predictions-channel-v1.1001" },
            listen["data"]["topics"].ToObject<string[]>());
        Assert.Equal(token, (string)listen["data"]["auth_token"]);

        var sent = new List<object>();
        // ConnectionOpened is raised with the object given to SendJson, so the same instance is
        // expected once.
        client.ConnectionOpened += (s, e) => sent.Add(e);
        var message = new JObject { ["id"] = Guid.NewGuid().ToString("N") };
        client.SendJson(message);
        Assert.True(JToken.DeepEquals(message, await session.Received((string)message["id"])));
        Assert.Same(message, Assert.Single(sent));

        // CloseSocket runs through Task.Run while Next waits for Closed2, which must report
        // NormalClosure.
        var closed = await session.Next<WebSocketCloseStatus>(h => client.Closed2 += h, () => Task.Run(client.CloseSocket));
        Assert.Equal(WebSocketCloseStatus.NormalClosure, closed);
        Assert.False(client.IsSocketOpen);
        // Sent after the close, this frame must raise nothing, so sent still holds a single item.
        client.SendJson(new JObject { ["id"] = "after close" });
        Assert.Single(sent);
    }

    [Fact]
    public async Task AnUnreachableServerClosesTheClientAsFailed()
    {
        // Loopback port 9 on wss refuses the connection, yet Connect returns true; the failure
        // only arrives later as Closed2 with InternalServerError.
        var client = new PubSubClient { Url = "wss://127.0.0.1:9/" };
        var closed = PubSubSession.Signal<WebSocketCloseStatus>();
        client.Closed2 += (s, e) => closed.TrySetResult(e);
        Assert.True(await client.Connect());
        Assert.Equal(WebSocketCloseStatus.InternalServerError, await closed.Task.WaitAsync(PubSubSession.Timeout));
        Assert.False(client.IsSocketOpen);
    }

    [Fact]
    public async Task OnlyAListenReplyWithTheTokenNonceAndNoErrorSetsIsListening()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        var listening = 0;
        client.Heartbeat += (s, e) => listening++;
        Assert.False(client.IsListening);
        // One reply has another nonce, and the other has the right nonce with an error; neither
        // may set IsListening, so only Drain's reply does, and the counter ends at 1.
        await session.Emit(PubSubSession.ListenReply("other", ""), PubSubSession.ListenReply(Module.r<string>(801851742), "ERR_BADAUTH"));
        await session.Drain();
        Assert.True(client.IsListening);
        Assert.Equal(1, listening);
    }

    [Fact]
    public async Task BitsAndRewardRedemptionRaiseTheirEvents()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.Flushed3 += session.Record<IndividualCheerEventArgs>("bits");
        client.Validated += session.Record<RewardRedemptionEventArgs>("redeemed");
        // A bits message and a reward-redeemed message on their Module topics; the payload's
        // fields come back on the event arguments below.
        await session.Emit(
            PubSubSession.Message(Module.s<string>(1407108609), new
            {
                data = new { user_name = "ann", user_id = "7", channel_id = "1001", channel_name = "chan", time = "2024-05-01T10:00:00Z", chat_message = "cheer100 hi", bits_used = 100, total_bits_used = 500, is_anonymous = false, context = "cheer" }
            }),
            PubSubSession.Message(Module.p<string>(-1695994825), new
            {
                type = "reward-redeemed",
                data = new
                {
                    redemption = new
                    {
                        id = "r1", channel_id = "1001", redeemed_at = "2024-05-01T10:00:00Z", user_input = "now",
                        user = new { id = "7", login = "ann", display_name = "Ann" },
                        reward = new { id = "w1", title = "Hydrate", prompt = "drink", cost = 50, is_user_input_required = true, is_enabled = true, global_cooldown = new { global_cooldown_seconds = 30 } }
                    }
                }
            }));
        await session.Drain();

        // The names follow the emit order, one event per frame.
        Assert.Equal(new[] { "bits", "redeemed" }, session.Names());
        var bits = session.Args<IndividualCheerEventArgs>("bits");
        // BitCount and TotalBitCount come from bits_used and total_bits_used, and Message comes
        // from chat_message.
        Assert.Equal(("ann", "1001", 100, 500, "cheer100 hi"), (bits.Username, bits.ChannelId, bits.BitCount, bits.TotalBitCount, bits.Message));
        var redeemed = session.Args<RewardRedemptionEventArgs>("redeemed");
        Assert.Equal(("r1", "7", "ann", "Ann", "1001"), (redeemed.RedemptionId, redeemed.UserId, redeemed.UserName, redeemed.DisplayName, redeemed.ChannelId));
        // GlobalCooldown is read from the nested global_cooldown_seconds.
        Assert.Equal(("w1", "Hydrate", 50, true, "now", 30), (redeemed.RewardId, redeemed.Title, redeemed.Cost, redeemed.InputRequired, redeemed.UserInput, redeemed.GlobalCooldown));
    }

    [Fact]
    public async Task EachModerationActionRaisesItsEventAndOthersNone()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.Saved += session.Record<ModerationTimeoutEvent>("timeout");
        client.Cleared += session.Record<ModerationBanEvent>("ban");
        client.Resized += session.Record<ModerationUnbanEvent>("unban");
        client.Flushed2 += session.Record<ModerationDeleteEvent>("delete");
        client.Failed += session.Record<ModerationModEvent>("mod");
        client.Warned += session.Record<ModerationWarningEvent>("vip");
        // Builds a moderation message with the given type and action; every frame targets "bob" in
        // channel 1001.
        string Action(string kind, string action, params string[] args) => PubSubSession.Message(Module.p<string>(-600136902),
            new { type = kind, data = new { moderation_action = action, channel_id = "1001", target_user_id = "8", target_user_login = "bob", created_by = "mod1", args } });
        // Nine frames but six expected events: only the type "moderation_action" raises one, so
        // vip_added, moderator_added and something_else raise none.
        await session.Emit(
            Action("moderation_action", Module.p<string>(5698162), "bob", "600", "spam"),
            Action("moderation_action", Module.p<string>(1006269081)),
            Action("moderation_action", Module.p<string>(1298952701)),
            Action("moderation_action", Module.o<string>(1818036844)),
            Action("moderation_action", Module.r<string>(596377722)),
            Action("moderation_action", "vip", "bob"),
            Action("vip_added", "vip", "bob"),
            Action("moderator_added", "mod"),
            Action("something_else", Module.p<string>(5698162)));
        await session.Drain();

        Assert.Equal(new[] { "timeout", "ban", "unban", "delete", "mod", "vip" }, session.Names());
        var timeout = session.Args<ModerationTimeoutEvent>("timeout");
        // The timeout event keeps the raw action, which must equal the Module value that was sent.
        Assert.Equal(("1001", "8", "bob", "mod1"), (timeout.ChannelId, timeout.TargetUserId, timeout.TargetUserLogin, timeout.CreatedBy));
        Assert.Equal(Module.p<string>(5698162), timeout.ModerationAction);
        Assert.Equal("bob", session.Args<ModerationWarningEvent>("vip").TargetUserDisplay);
    }

    [Fact]
    public async Task PredictionsRaiseTheEventOfTheirActionOrStatus()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.Saved2 += session.Record<PredictionProgressEvent>("create");
        client.Loaded2 += session.Record<ActionUpdatedEvent>("update");
        client.Failed2 += session.Record<ActionTerminatedEvent>("terminate");
        client.Reset += session.Record<PredictionEndedEvent>("end");
        client.Opened3 += session.Record<PredictionLockedEvent>("lock");
        client.Closed3 += session.Record<ChannelStateCreatedArgs>("created");
        client.Faulted += session.Record<ChannelStateActiveArgs>("active");
        client.Flushed += session.Record<ChannelStateChangedArgs>("locked");
        client.Evicted2 += session.Record<ChannelStateChangedArgs>("resolve pending");
        client.Refreshed += session.Record<ChannelStateChangedArgs>("resolved");
        client.Loaded += session.Record<ChannelStateCancelArgs>("cancel pending");
        client.Saved4 += session.Record<ChannelStateCancelArgs>("canceled");
        var blue = Guid.NewGuid();
        var pink = Guid.NewGuid();
        // blue is the winning outcome; pink has more points but loses, so the winner comes from
        // winning_outcome_id.
        var prediction = new
        {
            id = Guid.NewGuid(), title = "Win?", ended_at = "2024-05-01T10:05:00Z", winning_outcome_id = blue,
            outcomes = new[] { new { id = blue, title = "yes", total_points = 300 }, new { id = pink, title = "no", total_points = 700 } }
        };
        // Action builds a prediction message of the given type; State builds a channel-state
        // message with a new event id and the given status.
        string Action(string action) => PubSubSession.Message(Module.o<string>(-724890950), new { type = action, data = prediction });
        string State(string type, string status) => PubSubSession.Message(Module.p<string>(1986372176),
            new { type, data = new { @event = new { id = Guid.NewGuid(), title = "Win?", status } } });
        // An ended prediction with no outcomes comes first: it has no winner.
        await session.Emit(PubSubSession.Message(Module.o<string>(-724890950), new { type = "complete", data = new { id = Guid.NewGuid() } }));
        // create, update, terminate and complete raise create, update, terminate and end, archive
        // raises lock, and "other" raises nothing.
        await session.Emit(Action("create"), Action("update"), Action("terminate"), Action("complete"), Action("archive"), Action("other"));
        // Ten state frames give seven events: the lowercase "active" and event-other, which come
        // last, add none, and the two event-created frames give a single created.
        await session.Emit(State("event-created", "ACTIVE"), State("event-created", "LOCKED"), State("event-updated", "ACTIVE"),
            State("event-updated", "LOCKED"), State("event-updated", "RESOLVE_PENDING"), State("event-updated", "RESOLVED"),
            State("event-updated", "CANCEL_PENDING"), State("event-updated", "CANCELED"), State("event-updated", "active"),
            State("event-other", "ACTIVE"));
        await session.Drain();

        Assert.Equal(new[] { "end", "create", "update", "terminate", "end", "lock", "created", "active", "locked", "resolve pending", "resolved", "cancel pending", "canceled" },
            session.Names());
        var ended = session.Args<PredictionEndedEvent>("end");
        // Events[0] is the end raised by the outcome-less frame, with no winner; Args("end") takes
        // the later one.
        Assert.Null(((PredictionEndedEvent)session.Events[0].Args).WinningChoice);
        Assert.Equal(blue, ended.WinningChoice.Id);
        // Compared in UTC so the test does not depend on the machine's time zone.
        Assert.Equal(new DateTime(2024, 5, 1, 10, 5, 0, DateTimeKind.Utc), ended.EndedAt.ToUniversalTime());
        Assert.Equal("RESOLVED", session.Args<ChannelStateChangedArgs>("resolved").Prediction.Status);
    }

    [Fact]
    public async Task CommunityGoalsRaiseTheEventOfTheirTypeAndStatus()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.Closed5 += session.Record<PartialCampaignSnapshot>("partial");
        client.Updated2 += session.Record<FullCampaignSnapshot>("full");
        client.Changed += session.Record<CampaignSnapshotArgs>("ended");
        client.Stopped += session.Record<CommunityGoalSummaryArgs>("summary");
        client.Opened2 += session.Record<CommunityGoalUpdateArgs>("updated");
        client.Started += session.Record<CommunityGoalArgs>("contribution");
        client.Evicted += session.Record<RewardUpdateEventArgs>("reward updated");
        client.Cleared2 += session.Record<RewardNotificationEventArgs>("notification");
        client.Expired += session.Record<RewardRemovedEventArgs>("removed");
        // ends_at is three days ahead, which becomes DaysLeft 3 on the contribution event.
        object Goal(string status) => new { id = "g1", channel_id = "1001", title = "Goal", status, goal_amount = 1000, points_contributed = 300, duration_days = 7, ends_at = DateTime.Now.AddDays(3) };
        // Reward builds a message on the Module.r topic; test true adds the flag that turns into
        // IsTest.
        string Reward(string type, object data, bool test = false) => PubSubSession.Message(Module.r<string>(472944609), new { type, data }, test);
        var goals = Module.r<string>(2115180707);
        // Only the first goal frame carries the test flag, so the partial snapshot is a test and
        // the full one is not.
        await session.Emit(
            Reward(goals, new { timeStamp = "2024-05-01T10:00:00Z", community_goal = Goal(Module.q<string>(-1645459462)) }, true),
            Reward(goals, new { community_goal = Goal(Module.o<string>(-1771705876)) }),
            Reward(goals, new { community_goal = Goal(Module.s<string>(-933015487)) }),
            Reward(goals, new { community_goal = Goal(Module.s<string>(1739121303)) }),
            Reward(goals, new { community_goal = Goal("other") }),
            Reward(Module.o<string>(1100677971), new { community_goal = Goal("") }),
            Reward(Module.o<string>(-1521580262), new
            {
                contribution = new { channel_id = "1001", goal = Goal(""), user = new { id = "7", login = "ann", display_name = "Ann" }, user_points_contributed = 40 },
                redemption = new { reward = new { type = Module.r<string>(-1255931530) } }
            }),
            Reward(Module.p<string>(1251251822), new { updated_reward = new { id = "w1", channel_id = "1001", title = "Hydrate", cost = 75 } }),
            Reward(Module.o<string>(26646096), new { }),
            Reward(Module.r<string>(-1580239529), new { }));
        await session.Drain();

        // The contribution frame raises both contribution and a summary, which is why summary
        // appears twice.
        Assert.Equal(new[] { "partial", "full", "ended", "summary", "updated", "contribution", "summary", "reward updated", "notification", "removed" }, session.Names());
        var partial = session.Args<PartialCampaignSnapshot>("partial");
        Assert.Equal(("1001", "g1", 1000, 300, 7, true), (partial.ChannelId, partial.Id, partial.Amount, partial.Contributed, partial.Duration, partial.IsTest));
        Assert.False(session.Args<FullCampaignSnapshot>("full").IsTest);
        var contribution = session.Args<CommunityGoalArgs>("contribution");
        Assert.Equal(("g1", "ann", 40, 3), (contribution.Id, contribution.UserName, contribution.UserContributed, contribution.DaysLeft));
        // The summary checked is the last one, from the contribution; it is a UserInfo with the
        // contributor and the goal amount.
        var user = Assert.IsType<UserInfo>(session.Args<CommunityGoalSummaryArgs>("summary"));
        Assert.Equal(("7", "Ann", 1000), (user.UserId, user.DisplayName, user.Amount));
        Assert.Equal(("w1", "Hydrate", 75), (session.Args<RewardUpdateEventArgs>("reward updated").RewardId,
            session.Args<RewardUpdateEventArgs>("reward updated").Title, session.Args<RewardUpdateEventArgs>("reward updated").Cost));
    }

    [Fact]
    public async Task LevelStatesTrackTheLevelAndTheListenersUntilTheStatus()
    {
        await using var session = await PubSubSession.Open(services);
        session.Client.Saved3 += session.Record<ResponseBase>("level");
        // progress.value is the level and progress.total the total goal; value, goal and remaining
        // give LevelTotal, LevelGoal and Total.
        var level = new { value = 30, goal = 60, remaining = 120, progress = new { value = 2, total = 500 } };
        string State(string type, object data) => PubSubSession.Message(Module.o<string>(1222840268), new { type, data });
        string Joined(string id) => State(Module.s<string>(-1464132998), new { user_id = id, user_login = "u" + id, user_display_name = "U" + id, level });
        // The same listener joins twice: contributors count 1, 1, then 2 when listener 2 joins.
        await session.Emit(
            State(Module.q<string>(-1448131200), new { level }),
            Joined("1"), Joined("1"), Joined("2"),
            State(Module.o<string>(2043265917), new { listener = new { id = "3", login = "u3", display_name = "U3" } }),
            State(Module.r<string>(2059213068), new { level }),
            State(Module.p<string>(-2070377610), new { }),
            State(Module.r<string>(2059213068), new { level }));
        await session.Drain();

        var levels = session.Events.Select(e => e.Args).ToArray();
        Assert.Equal(new[] { typeof(LevelProgress), typeof(UserLevelProgress), typeof(UserLevelProgress), typeof(UserLevelProgress), typeof(LevelProgress2), typeof(LevelStatus), typeof(LevelProgress2) },
            levels.Select(l => l.GetType()));
        var progress = (LevelProgress)levels[0];
        // Percent below level 5 is LevelTotal over LevelGoal: 30 / 60 = 0.5.
        Assert.Equal((2, 30, 60, 500, 120, 0.5m), (progress.Level, progress.LevelTotal, progress.LevelGoal, progress.TotalGoal, progress.Total, progress.Percent));
        Assert.Equal(new[] { 1, 1, 2 }, levels.OfType<UserLevelProgress>().Select(l => l.Contributors));
        // The Module.o frame adds listener 3, so the next level update counts three contributors.
        Assert.Equal(3, ((LevelProgress2)levels[4]).Contributors);
        // The status names listener 3 as Conductor and lists all three contributors in no fixed
        // order, hence the sort below.
        var status = (LevelStatus)levels[5];
        Assert.Equal(("3", "u3", "U3"), (status.Conductor.Id, status.Conductor.Name, status.Conductor.Display));
        Assert.Equal(new[] { "1", "2", "3" }, status.Contributors.Select(c => c.Id).OrderBy(id => id));
        Assert.Equal((2, 3), (status.Level, status.ContributorCount));
        // The count is back at 0 after the status, so the status clears the contributors.
        Assert.Equal(0, ((LevelProgress2)levels[6]).Contributors);
    }

    [Fact]
    public async Task FromLevelFiveThePercentIsOfTheTotalGoalAndNoGoalIsZeroPercent()
    {
        await using var session = await PubSubSession.Open(services);
        session.Client.Saved3 += session.Record<ResponseBase>("level");
        var level = new { value = 30, goal = 60, remaining = 120, progress = new { value = 5, total = 500 } };
        string State(string type, object data) => PubSubSession.Message(Module.o<string>(1222840268), new { type, data });
        // A status before any level state has every goal at zero.
        var status = State(Module.p<string>(-2070377610), new { });
        await session.Emit(status, State(Module.q<string>(-1448131200), new { level }), State(Module.s<string>(-1464132998), new { user_id = "1", level }),
            State(Module.r<string>(2059213068), new { level }), status);
        await session.Drain();

        // At level 5 Percent is Total over TotalGoal: 120 / 500 = 0.24; the status sent before any
        // level state gives 0.
        Assert.Equal(new[] { 0m, 0.24m, 0.24m, 0.24m, 0.24m }, session.Events.Select(e => (decimal)((dynamic)e.Args).Percent));
    }

    [Fact]
    public async Task ChannelStatusIsRaisedOnlyWhenTheGameOrTheStatusChanges()
    {
        await using var session = await PubSubSession.Open(services);
        session.Client.ChannelStatusReceived += session.Record<ChannelStatusEventArgs>("status");
        var update = Module.o<string>(-1148132147);
        // Status builds a channel-update message; game names are "G" plus the id.
        string Status(string type, string status, string oldStatus, string gameId, string oldGameId) => PubSubSession.Message(Module.o<string>(2046746529),
            new { type, channel_id = "1001", channel = "chan", status, old_status = oldStatus, game = "G" + gameId, old_game = "G" + oldGameId, game_id = gameId, old_game_id = oldGameId });
        // "Title" against "title" with the same game raises nothing, so the comparison ignores
        // case; new against old and a game change raise one event each, and the type "other"
        // raises none.
        await session.Emit(Status(update, "Title", "title", "1", "1"), Status(update, "new", "old", "1", "1"),
            Status(update, "same", "same", "2", "1"), Status("other", "new", "old", "2", "1"));
        await session.Drain();

        Assert.Equal(new[] { "status", "status" }, session.Names());
        var changed = (ChannelStatusEventArgs)session.Events[1].Args;
        Assert.Equal(("1001", "chan", "same", "2", "G2", "1", "G1"), (changed.ChannelId, changed.Channel, changed.StreamStatus,
            changed.CurrentGame.GameId, changed.CurrentGame.GameName, changed.PreviousGame.GameId, changed.PreviousGame.GameName));
    }

    [Fact]
    public async Task CountdownContactAndDonationFramesRaiseTheEventTheirContentChooses()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.Opened4 += session.Record<CountdownEventArgs>("countdown");
        client.Loaded4 += session.Record<ContactEventArgs>("contact");
        client.Refreshed2 += session.Record<DonationProgressEventArgs>("progress");
        client.Expired2 += session.Record<DonationGoalEventArgs>("goal reached");
        string Donation(string type, int total) => PubSubSession.Message(Module.p<string>(1571168497), new { type, donation_total = total, goal_target = 100 });
        // The frame with length and scheduled raises countdown, and the frame with only name
        // raises contact, on the same topic.
        await session.Emit(
            PubSubSession.Message(Module.s<string>(1309366449), new { length = 90, scheduled = true }),
            PubSubSession.Message(Module.s<string>(1309366449), new { name = "x" }),
            Donation("donation-progress", 40), Donation("donation-progress", 100), Donation("donation-progress", 120), Donation("other", 40));
        await session.Drain();

        Assert.Equal(new[] { "countdown", "contact", "progress", "goal reached", "goal reached" }, session.Names());
        Assert.Equal((90, true), (session.Args<CountdownEventArgs>("countdown").Length, session.Args<CountdownEventArgs>("countdown").Scheduled));
        Assert.Equal(40, session.Args<DonationProgressEventArgs>("progress").Donation.DonationTotal);
    }

    [Fact]
    public async Task ProcessMessageQueuesAFrameAndRefusesMalformedTextThatTheSocketDrops()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        client.Flushed3 += session.Record<IndividualCheerEventArgs>("bits");
        var bits = PubSubSession.Message(Module.s<string>(1407108609), new { data = new { user_name = "ann", bits_used = 5 } });
        // ProcessMessage handles a frame directly and throws JsonReaderException on malformed
        // text; over the socket the same text is dropped and the next frame is still handled.
        client.ProcessMessage(bits);
        Assert.ThrowsAny<JsonReaderException>(() => client.ProcessMessage("{not json"));
        await session.Emit("{not json", bits);
        await session.Drain();

        Assert.Equal(new[] { "bits", "bits" }, session.Names());
        Assert.Equal(5, session.Args<IndividualCheerEventArgs>("bits").BitCount);
    }

    [Fact]
    public async Task ReconnectFrameClosesTheSocket()
    {
        await using var session = await PubSubSession.Open(services);
        // A frame whose only content is the Module.o type makes the client close with
        // NormalClosure.
        var closed = await session.Next<WebSocketCloseStatus>(h => session.Client.Closed2 += h,
            () => session.Emit(PubSubSession.Frame(Module.o<string>(-922903074))));
        Assert.Equal(WebSocketCloseStatus.NormalClosure, closed);
    }

    [Fact]
    public async Task AfterAReconnectASilentClientPingsAPongKeepsItOpenAndNoAnswerClosesIt()
    {
        await using var session = await PubSubSession.Open(services);
        var client = session.Client;
        // The closed connection's heartbeat must end with it: a loop left running would ping beside the new one.
        await session.Next<WebSocketCloseStatus>(h => client.Closed2 += h, () => Task.Run(client.CloseSocket));
        // Reconnects on the same client and waits for Reconnecting before the heartbeat checks.
        await session.Next<EventArgs>(h => client.Reconnecting += (s, e) => h(s, e), async () => Assert.True(await client.Connect()));
        var closed = PubSubSession.Signal<WebSocketCloseStatus>();
        client.Closed2 += (s, e) => closed.TrySetResult(e);

        // The heartbeat pings once no message came for 30 s; the last message's time is set back instead of waiting.
        var lastMessageAt = typeof(PubSubClient).GetField("lastMessageAt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Moves the last message time a minute back and waits for ConnectionOpened, which carries
        // the frame the heartbeat sent.
        Task<object> Ping() => session.Next<object>(h => client.ConnectionOpened += h, () =>
        {
            lastMessageAt.SetValue(client, DateTime.UtcNow.AddMinutes(-1));
            return Task.CompletedTask;
        });

        var ping = (JObject)await Ping();
        // The ping is a PING frame with the nonce "PLACEHOLDER".
        Assert.Equal(("PING", "PLACEHOLDER"), ((string)ping["type"], (string)ping["nonce"]));
        // The pong comes 3 s into the 5 s that the ping waits; the client stays open past them.
        await Task.Delay(3000);
        // The Module.q frame raises MessageReceived2 as the pong; 3 s plus 3.5 s passes the 5 s
        // wait, so the socket stays open only because the pong was taken.
        await session.Next<object>(h => client.MessageReceived2 += h, () => session.Emit(PubSubSession.Frame(Module.q<string>(1973426000))));
        await Task.Delay(3500);
        Assert.False(closed.Task.IsCompleted);
        Assert.True(client.IsSocketOpen);

        // The stand-in answers a PING with a plain PONG, which carries no pong token: the client closes as unanswered.
        await Ping();
        // The second ping gets no pong token, so the client closes with NormalClosure.
        Assert.Equal(WebSocketCloseStatus.NormalClosure, await closed.Task.WaitAsync(PubSubSession.Timeout));
        Assert.False(client.IsSocketOpen);
    }
}
