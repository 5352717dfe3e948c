/*
 * Two-valued reply status, visible only inside this assembly: Nack is 0 and Ack is 1.
 */
namespace XdOnePlusComms.Enums;

internal enum CommsStatus
{
    Nack,
    Ack
}
