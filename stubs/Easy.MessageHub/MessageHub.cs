// Stand-in for the Easy.MessageHub package (not served by any registry): only the members the project calls.
namespace Easy.MessageHub;

/// <summary>
/// Delivers each message synchronously, on the publisher's thread, to every subscriber whose type
/// the message is assignable to; a handler that throws does not stop the others.
/// </summary>
public sealed class MessageHub : IMessageHub
{
    private readonly object _gate = new();
    private readonly List<(Guid Token, Type Type, Action<object> Handler)> _subscriptions = [];

    public Guid Subscribe<T>(Action<T> action)
    {
        ArgumentNullException.ThrowIfNull(action);
        var token = Guid.NewGuid();
        lock (_gate)
        {
            _subscriptions.Add((token, typeof(T), message => action((T)message)));
        }
        return token;
    }

    public void Publish<T>(T message)
    {
        (Guid Token, Type Type, Action<object> Handler)[] targets;
        lock (_gate)
        {
            targets = [.. _subscriptions];
        }

        foreach (var subscription in targets)
        {
            if (!subscription.Type.IsInstanceOfType(message))
            {
                continue;
            }

            try
            {
                subscription.Handler(message);
            }
            catch (Exception)
            {
                // One failing subscriber must not keep the message from the others.
            }
        }
    }

    public void Unsubscribe(Guid token)
    {
        lock (_gate)
        {
            _subscriptions.RemoveAll(s => s.Token == token);
        }
    }
}
