namespace QuaroTia.Lib.Messaging.Messages;

/// <summary>
/// A notification to show: an update's version, or a title, a body and whether it is a warning.
/// </summary>
public class NotificationMessage
{
    public NotificationMessage(NotificationType type, params object[] args)
    {
        Type = type;
        Args = args;
    }

    public NotificationType Type { get; }

    public object[] Args { get; }
}
