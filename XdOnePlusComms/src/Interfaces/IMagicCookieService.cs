/*
 * Supplies a one-byte cookie: Generate makes one, and MagicCookie exposes the current value.
 */
namespace XdOnePlusComms.Interfaces;

public interface IMagicCookieService
{
    byte MagicCookie { get; }
    
    byte Generate();
}
