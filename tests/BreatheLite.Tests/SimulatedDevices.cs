using Xunit;

// One HOME holds one settings.json, which app-level tests in every class read and some write: classes run
// one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BreatheLite.Tests;

// Test classes that talk to the simulated devices run one at a time, so no two open a port at once.
[CollectionDefinition("Devices", DisableParallelization = true)]
public class DevicesCollection;

// The README's test command plugs in three pairs (an XD One and an XD One Plus each). A download
// takes a device's new records and a clear or an update wipes them, so each group keeps to its pair.
public static class Pairs
{
    public static readonly string[] Comms = ["XD00001", "XP00002"];
    public static readonly string[] App = ["XD00003", "XP00004"];
    public static readonly string[] Changes = ["XD00005", "XP00006"];
}
