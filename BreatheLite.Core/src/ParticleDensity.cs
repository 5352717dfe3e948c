/*
 * Holds a named particle density value keyed by a time-ordered version 7 Guid. New instances count
 * as user defined unless changed.
 */
namespace BreatheLite.Core.Models;

public class ParticleDensity
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public float Value { get; set; }
    public bool UserDefined { get; set; } = true;

    public ParticleDensity()
    {
        Id = Guid.CreateVersion7();
        Name = string.Empty;
        Value = 0f;
    }

    public ParticleDensity(string name, float value)
    {
        Id = Guid.CreateVersion7();
        Name = name;
        Value = value;
    }
}
