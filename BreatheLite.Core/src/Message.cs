using BreatheLite.Core.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents a message with a specified type and associated data.
/// </summary>
/// <param name="MessageType">The type of the message, indicating its purpose.</param>
/// <param name="Data">The data payload associated with the message.</param>
public record Message<T>(MessageType MessageType, T Data);

/// <summary>
/// Represents a message with a specified type and associated data.
/// </summary>
/// <param name="MessageType">The type of the message, indicating its purpose.</param>
public record Message(MessageType MessageType);
