namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an annotation that can be displayed on a chart
/// </summary>
public class ChartAnnotation
{
    /// <summary>
    /// Constructs a blank chart annotation and automatically generates a unique annotation Id
    /// </summary>
    public ChartAnnotation()
    {
        Id = Guid.CreateVersion7();
    }

    /// <summary>
    /// Constructs a chart annotation and automatically generates a unique annotation Id
    /// </summary>
    /// <param name="serial">The device serial number</param>
    /// <param name="inCabTestId">The in-cab test identifier</param>
    /// <param name="text">The annotation text</param>
    /// <param name="x">The X co-ordinate</param>
    /// <param name="y">The Y co-ordinate</param>
    /// <param name="xOffset">The distance in pixels between the X co-ordinate and the left hand side of the annotation's anchor point</param>
    /// <param name="yOffset">The distance in pixels between the Y co-ordinate and the bottom of the annotation's anchor point</param>
    public ChartAnnotation(string serial, Guid inCabTestId, string text, DateTime x, double y, double xOffset = 0, double yOffset = -40)
    {
        Id = Guid.CreateVersion7();
        Serial = serial;
        TestId = inCabTestId;
        X = x;
        Y = y;
        Text = text;
        Ax = xOffset;
        Ay = yOffset;
    }

    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; private set; }

    /// <summary>
    /// Gets or sets the device's serial number
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the in-cab test identifier
    /// </summary>
    public Guid TestId { get; set; }

    /// <summary>
    /// Gets or sets the X co-ordinate of the chart annotation
    /// </summary>
    public DateTime X { get; set; }

    /// <summary>
    /// Gets or sets the Y co-ordinate of the chart annotation
    /// </summary>
    public double Y { get; set; }

    /// <summary>
    /// Gets or sets the chart annotation text
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the distance in pixels between the X co-ordinate and the left hand side of the annotation's anchor point
    /// </summary>
    public double Ax { get; set; }

    /// <summary>
    /// Gets or sets the distance in pixels between the Y co-ordinate and the bottom of the annotation's anchor point
    /// </summary>
    public double Ay { get; set; }
}
