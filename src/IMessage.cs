/// <summary>
/// Marks the classes that a PubSub message's text is read into (ChannelMessage.MessageData).
/// </summary>
public interface IMessage
{
}
