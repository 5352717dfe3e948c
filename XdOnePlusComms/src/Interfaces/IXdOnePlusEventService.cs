/*
 * Decodes one event record, or the event counts, from reply bytes.
 */
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusEventService
{
    XdOnePlusDeviceEvent GenerateEvent(byte[] data);
    
    XdOnePlusEventsCount GetEventsCount(byte[] data);
}
