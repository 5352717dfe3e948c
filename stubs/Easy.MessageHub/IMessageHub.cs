// Stand-in for the Easy.MessageHub package (not served by any registry): only the members the project calls.
namespace Easy.MessageHub;

/// <summary>
/// An in-process hub: publishers send any object, subscribers receive those assignable to the type they asked for.
/// </summary>
public interface IMessageHub
{
    Guid Subscribe<T>(Action<T> action);

    void Publish<T>(T message);

    void Unsubscribe(Guid token);
}
