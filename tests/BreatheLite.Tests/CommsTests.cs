/*
 * Tests XdOnePlusComms against an in-memory serial link. Each test builds the real comms service
 * through dependency injection, with Link registered as IComms, and queues the payloads the device
 * would answer with. It then checks what the service decodes. Frame builds replies the way the
 * device frames them, so they pass the service's length, cookie and checksum checks unless a test
 * spoils one. Link answers from inside Send, so each reply arrives before Send returns, and a
 * command with no queued payload gets no reply.
 */
using Jalmebex.Particulates.Enums;
using Microsoft.Extensions.DependencyInjection;
using XdOnePlusComms;
using XdOnePlusComms.Enums;
using Xunit;

namespace BreatheLite.Tests;

public class CommsTests
{
    // Frame: AA, length, cookie, command, payload, then the low 16 bits of the byte sum, high byte first.
    private static byte[] Frame(byte cookie, byte command, byte[] payload)
    {
        // The length byte counts the whole frame: four header bytes, the payload and two checksum
        // bytes. A 1-byte payload therefore gives 7.
        List<byte> f = [0xAA, (byte)(payload.Length + 6), cookie, command, .. payload];
        int sum = f.Sum(b => b);
        // The sum covers the header and payload but not itself. Only its low 16 bits are kept, so
        // a sum of 0x1F3 is sent as 0x01, 0xF3.
        return [.. f, (byte)(sum >> 8), (byte)sum];
    }

    // The serial link as XdOnePlusComms sees it: each request is answered with the next payload queued for its command.
    internal sealed class Link : IComms
    {
        public readonly Dictionary<byte, Queue<byte[]>> Replies = [];
        public readonly List<byte> Commands = [];
        public event EventHandler<byte[]>? DataReceived;
        public string PortName => "/dev/cu.usbmodemTEST";
        public bool Open(string port) => true;
        public bool Close() => true;
        public List<string> GetComPorts() => [PortName];

        public bool Send(List<byte> data)
        {
            // Index 3 of a request is its command byte. It is logged whether or not a reply
            // follows, so tests can count requests that went unanswered.
            Commands.Add(data[3]);
            if (Replies.TryGetValue(data[3], out var q) && q.Count > 0)
            {
                // The reply echoes the request's cookie from index 2, so it matches what the
                // service sent. Each queued payload is dequeued and answers one request only.
                DataReceived?.Invoke(this, Frame(data[2], data[3], q.Dequeue()));
            }
            return true;
        }
    }

    private static (XdOnePlusComms.XdOnePlusComms, Link) Create()
    {
        var link = new Link();
        // Link is registered after AddXdOnePlusComms, so resolving IComms gives the last
        // registration, this Link.
        var provider = new ServiceCollection().AddLogging().AddXdOnePlusComms().AddSingleton<IComms>(link).BuildServiceProvider();
        // The cast to the concrete type gives the tests _magicCookie and ProcessIncomingData.
        return ((XdOnePlusComms.XdOnePlusComms)provider.GetRequiredService<IXdOnePlusComms>(), link);
    }

    // XD One Plus record payload: seconds @4, quarter-hours @8, TSP @12, live/STEL/TWA floats @16..60, lon @64, lat @68 (frame offsets).
    private const uint Seconds = 1_700_000_000;
    private static byte[] RecordPayload()
    {
        // A 68-byte payload makes a 74-byte frame, and payload offset n is frame offset n + 4 in
        // the layout above.
        var p = new byte[68];
        BitConverter.GetBytes(Seconds).CopyTo(p, 0);
        // A quarter-hour count of 4 gives an offset of 4 × 15 min = 1 hour.
        p[4] = 4; // +1 hour
        BitConverter.GetBytes(1234u).CopyTo(p, 8);
        for (int i = 0; i < 12; i++)
        {
            // The floats 1000, 2000 … 12000 fill the twelve live/STEL/TWA slots at payload offsets
            // 12..56.
            BitConverter.GetBytes(1000f * (i + 1)).CopyTo(p, 12 + 4 * i);
        }
        BitConverter.GetBytes(float.NaN).CopyTo(p, 12 + 4 * 11); // PM10 TWA: no reading
        BitConverter.GetBytes(-1.5f).CopyTo(p, 60);
        BitConverter.GetBytes(53.25f).CopyTo(p, 64);
        return p;
    }

    [Fact]
    public async Task Logged_telemetry_download_keeps_good_records_in_ug_and_stops_at_no_data_reply()
    {
        var (comms, link) = Create();
        var count = new byte[8];
        BitConverter.GetBytes(3u).CopyTo(count, 0);
        BitConverter.GetBytes(3u).CopyTo(count, 4);
        // The count reply holds two uints, both 3.
        link.Replies[(byte)Command.GetTelemetryCount] = new([count]);
        // The second reply, a lone 0x00, is the no-data reply.
        link.Replies[(byte)Command.GetNewTelemetry] = new([RecordPayload(), [0x00]]);

        var (status, records) = await comms.GetTelemetryAsync(XdOneModels.XdOnePlus, CancellationToken.None);

        Assert.Equal(Status.NoMoreData, status);
        var t = Assert.Single(records);
        // Seconds is read as the wall-clock time at the device's offset, not as UTC. The expected
        // clock reads epoch + Seconds at +01:00.
        Assert.Equal(new DateTimeOffset(new DateTime(1970, 1, 1).AddSeconds(Seconds), TimeSpan.FromHours(1)), t.Timestamp);
        Assert.Equal(1234u, t.Tsp);
        Assert.Equal([1000f, 2000f, 3000f, 4000f, 5000f, 6000f, 7000f, 8000f, 9000f, 10000f, 11000f, -1f],
            [t.Pm1Live, t.Pm25Live, t.Pm425Live, t.Pm10Live, t.Pm1Stel, t.Pm25Stel, t.Pm425Stel, t.Pm10Stel, t.Pm1Twa, t.Pm25Twa, t.Pm425Twa, t.Pm10Twa]);
        Assert.Equal((-1.5f, 53.25f), (t.Longitude, t.Latitude));
        // The no-data reply to the second request ends the download before the third.
        Assert.Equal(2, link.Commands.Count(c => c == (byte)Command.GetNewTelemetry));
        // A count request the device leaves unanswered ends the download as an error.
        var (unanswered, _) = Create();
        // No replies are queued here, so even the count request goes unanswered.
        Assert.Equal(Status.Error, (await unanswered.GetTelemetryAsync(XdOneModels.XdOnePlus, CancellationToken.None)).Item1);
    }

    [Fact]
    public async Task Live_telemetry_in_mg_m3_divides_dust_readings_by_1000()
    {
        var (comms, link) = Create();
        link.Replies[(byte)Command.GetLiveTelemetry] = new([RecordPayload()]);

        var t = await comms.GetLiveTelemetryAsync(XdOneModels.XdOnePlus, Units.mg_m3);

        // Each dust value is divided by 1000. This includes the -1 that the NaN TWA becomes, which
        // gives -0.001, while TSP stays 1234.
        Assert.Equal([1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f, 11f, -0.001f],
            [t.Pm1Live, t.Pm25Live, t.Pm425Live, t.Pm10Live, t.Pm1Stel, t.Pm25Stel, t.Pm425Stel, t.Pm10Stel, t.Pm1Twa, t.Pm25Twa, t.Pm425Twa, t.Pm10Twa]);
        Assert.Equal(1234u, t.Tsp);
    }

    [Theory]
    [InlineData(false, false, true)]
    [InlineData(true, false, false)]
    [InlineData(false, true, false)]
    public void Reply_with_wrong_checksum_or_cookie_is_refused(bool badChecksum, bool badCookie, bool accepted)
    {
        var (comms, _) = Create();
        // The cookie is set directly, so that a frame cookie of 0x42 matches and 0x43 doesn't.
        comms._magicCookie = 0x42;
        var frame = Frame(badCookie ? (byte)0x43 : (byte)0x42, (byte)Command.GetBatteryLevel, [80]);
        if (badChecksum)
        {
            // Flipping the low bit of the checksum's low byte puts the checksum off by one.
            frame[^1] ^= 0x01;
        }

        Assert.Equal(accepted, comms.ProcessIncomingData(frame));
    }
}
