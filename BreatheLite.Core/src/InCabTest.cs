using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an in-cab test and its associated parameters.
/// </summary>
public class InCabTest
{
    private const double Max = 2500;
    private const double Min = 25;

    /// <summary>
    /// Test duration in minutes
    /// </summary>
    private const int TestDuration = 15;

    /// <summary>
    /// Constructs a blank in-cab test object and initializes fields
    /// </summary>
    public InCabTest()
    {
        Minimum = Min;
        Maximum = Max;
        Duration = TestDuration;
        Start = DateTime.UtcNow;
        End = DateTime.UtcNow.AddMinutes(Duration);
    }

    /// <summary>
    /// Constructs an in-cab test object and initializes fields
    /// </summary>
    public InCabTest(string name, string serial, PmSizes pmSize)
    {
        Minimum = Min;
        Maximum = Max;
        Duration = TestDuration;
        Start = DateTime.UtcNow;
        End = DateTime.UtcNow.AddMinutes(Duration);

        Name = name;
        Serial = serial;
        PmSize = pmSize;
    }

    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; private set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the device's serial number
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the test
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the pm size type of the test
    /// </summary>
    public PmSizes PmSize { get; set; }

    /// <summary>
    /// Gets or sets the start time of the test
    /// </summary>
    public DateTime Start { get; set; }

    /// <summary>
    /// Gets or sets the end time of the test
    /// </summary>
    public DateTime End { get; set; }

    /// <summary>
    /// Gets or sets the duration of the test
    /// </summary>
    public int Duration { get; set; }

    /// <summary>
    /// Gets or sets the minimum concentration value (µg/m³)
    /// </summary>
    public double Minimum { get; set; }

    /// <summary>
    /// Gets or sets the maximum concentration value (µg/m³)
    /// </summary>
    public double Maximum { get; set; }
}
