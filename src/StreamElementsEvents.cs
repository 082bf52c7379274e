using System;
using Newtonsoft.Json.Linq;

// What StreamElementsClient hands to its handlers, and the engine.io framing it shares with the Streamlabs
// SocketClient.
public class ErrorNotice
{
	public ErrorNotice(string title, string message, bool isError)
	{
		Title = title;
		Message = message;
		IsError = isError;
	}

	public string Title { get; }

	public string Message { get; }

	public bool IsError { get; }
}

public class EventReceivedEventArgs : EventArgs
{
	public EventReceivedEventArgs(EventPayload payload, string kind)
	{
		Payload = payload;
		Kind = kind;
	}

	public EventPayload Payload { get; }

	public string Kind { get; }
}

public class DataReceivedEventArgs : EventArgs
{
	public DataReceivedEventArgs(EventData data, string kind)
	{
		Data = data;
		Kind = kind;
	}

	public EventData Data { get; }

	public string Kind { get; }
}

public class AckReceivedEventArgs : EventArgs
{
	public AckReceivedEventArgs(AckData data)
	{
		Data = data;
	}

	public AckData Data { get; }
}

// A tip, test or subscriber event (StreamElements), a donation (Streamlabs).
public class EventPayload
{
	public string Name { get; set; }

	public string Username { get; set; }

	public string DisplayName { get; set; }

	public decimal Amount { get; set; }

	public string Currency { get; set; }

	public string Message { get; set; }
}

// A cheer or a subscription.
public class EventData
{
	public string Username { get; set; }

	public string DisplayName { get; set; }

	public decimal Amount { get; set; }

	public string Message { get; set; }
}

// An anonymous gift subscription.
public class AckData
{
	public string Sender { get; set; }

	public decimal Amount { get; set; }

	public string Tier { get; set; }

	public string Message { get; set; }
}

// Engine.io packet types: the first character of a frame.
public enum EnginePacketType
{
	Open = 0,
	Close = 1,
	Ping = 2,
	Pong = 3,
	Message = 4
}

// Socket.io packet types: the second character of a message frame.
public enum SocketPacketType
{
	Connected = 0,
	Disconnected = 1,
	Event = 2
}

public static class JsonHelper
{
	// True for null, JSON null, "", [] and {}.
	public static bool IsNullOrEmpty(JToken token)
	{
		return token == null
			|| token.Type == JTokenType.Null
			|| (token.Type == JTokenType.String && token.ToString().Length == 0)
			|| ((token.Type == JTokenType.Array || token.Type == JTokenType.Object) && !token.HasValues);
	}
}
