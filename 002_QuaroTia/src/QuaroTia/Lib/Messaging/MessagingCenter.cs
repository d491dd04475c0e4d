/*
 * Handlers are kept per exact type argument, so a message published as a derived type does not
 * reach handlers subscribed to a base type, and there is no way to unsubscribe.
 */
namespace QuaroTia.Lib.Messaging;

/// <summary>
/// Hands each published message to the subscribers of its type, on the publishing thread.
/// </summary>
public static class MessagingCenter
{
    private static readonly object Lock = new();
    private static readonly Dictionary<Type, List<Action<object>>> Subscribers = new();

    public static void Subscribe<T>(Action<T> action) where T : notnull
    {
        lock (Lock)
        {
            if (!Subscribers.TryGetValue(typeof(T), out var list))
                Subscribers[typeof(T)] = list = new();
            list.Add(message => action((T)message));
        }
    }

    public static void Publish<T>(T message) where T : notnull
    {
        Action<object>[] actions;
        // Handlers run on a copy taken under the lock, so one that subscribes during Publish
        // cannot change the array being walked.
        lock (Lock)
            actions = Subscribers.TryGetValue(typeof(T), out var list) ? list.ToArray() : [];

        foreach (var action in actions)
            action(message);
    }
}
