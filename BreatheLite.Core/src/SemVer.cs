using System.Text.RegularExpressions;

namespace BreatheLite.Core.Models;

/// <summary>
/// A SemVer class that provides utility methods for working with semantic versioning (MAJOR.MINOR.PATCH.BUILD).
/// </summary>
public partial class SemVer : IComparable, IComparable<SemVer>
{
    /// <summary>
    /// A read-only property that exposes the MAJOR component of the semantic version. MAJOR version (MAJOR.x.x.x)
    /// </summary>
    public int Major { get; init; }

    /// <summary>
    /// A read-only property that exposes the MINOR component of the semantic version. MINOR version (x.MINOR.x.x)
    /// </summary>
    public int Minor { get; init; }

    /// <summary>
    /// A read-only property that exposes the PATCH component of the semantic version. PATCH version (x.x.PATCH.x)
    /// </summary>
    public int Patch { get; init; }

    /// <summary>
    /// A read-only property that exposes the BUILD component of the semantic version. BUILD version (x.x.x.BUILD)
    /// </summary>
    public int Build { get; init; }

    /// <summary>
    /// An empty constructor for <see cref="SemVer"/>.
    /// </summary>
    public SemVer()
    {
        Major = 0;
        Minor = 0;
        Patch = 0;
        Build = 0;
    }

    /// <summary>
    /// A constructor for <see cref="SemVer"/> accepting four integer parameters for MAJOR, MINOR, PATCH, and BUILD.
    /// </summary>
    /// <param name="major"> MAJOR version (MAJOR.x.x.x)</param>
    /// <param name="minor"> MINOR version (x.MINOR.x.x)</param>
    /// <param name="patch"> PATCH version (x.x.PATCH.x)</param>
    /// <param name="build"> BUILD version (x.x.x.BUILD)</param>
    public SemVer(int major, int minor, int patch, int build)
    {
        Major = major;
        Minor = minor;
        Patch = patch;
        Build = build;
    }

    /// <summary>
    /// A constructor for <see cref="SemVer"/> accepting a string version in the format MAJOR.MINOR.PATCH.BUILD.
    /// </summary>
    /// <param name="version">Stores version in the MAJOR.MINOR.PATCH.BUILD format.</param>
    public SemVer(string version)
    {
        Major = 0;
        Minor = 0;
        Patch = 0;
        Build = 0;

        if (string.IsNullOrWhiteSpace(version) || string.IsNullOrEmpty(version))
        {
            return;
        }

        // Any prefix before the first digit is dropped, so "v1.2.3" parses as 1.2.3.0.
        version = StripLeadingNonDigits(version).Trim();

        string[] splits = version.Split('.', StringSplitOptions.RemoveEmptyEntries);

        if (splits.Length == 0)
        {
            return;
        }

        for (int i = 0; i < splits.Length; i++)
        {
            // All non-digits are removed from each part, so "3-beta" becomes 3. A part with no
            // digits becomes empty and is read as 0.
            splits[i] = NonDigitsRegex().Replace(splits[i], string.Empty);
            if (splits[i].Length == 0)
            {
                splits[i] = "0";
            }
        }

        if (splits.Length >= 1)
        {
            Major = Convert.ToInt32(splits[0]);
        }

        if (splits.Length >= 2)
        {
            Minor = Convert.ToInt32(splits[1]);
        }

        if (splits.Length >= 3)
        {
            Patch = Convert.ToInt32(splits[2]);
        }

        if (splits.Length >= 4)
        {
            Build = Convert.ToInt32(splits[3]);
        }
    }

    /// <summary>
    /// A method that checks that the value of the current version is greater than the version stored in the other version.
    /// </summary>
    /// <param name="other">The other version to compare against.</param>
    /// <returns>True if the current version is greater, false otherwise.</returns>
    public bool IsGreaterThan(SemVer other)
    {
        if (Major > other.Major)
        {
            return true;
        }
        if (Major < other.Major)
        {
            return false;
        }

        if (Minor > other.Minor)
        {
            return true;
        }
        if (Minor < other.Minor)
        {
            return false;
        }

        if (Patch > other.Patch)
        {
            return true;
        }
        if (Patch < other.Patch)
        {
            return false;
        }

        if (Build > other.Build)
        {
            return true;
        }

        return Build < other.Build ? false : false;
    }

    /// <summary>
    /// Checks if the version is valid.
    /// </summary>
    /// <returns>True if valid</returns>
    public bool IsValid()
    {
        // The string constructor cannot yield negative parts because the minus sign is stripped,
        // so only the integer constructor can produce an invalid version.
        return !(Major < 0 || Minor < 0 || Patch < 0 || Build < 0);
    }

    /// <summary>
    /// Converts to a string in the format MAJOR.MINOR.PATCH.BUILD.
    /// </summary>
    /// <returns>MAJOR.MINOR.PATCH.BUILD</returns>
    public override string ToString() => $"{Major}.{Minor}.{Patch}.{Build}";

    /// <summary>
    /// A method that removes prefixes that do not contain numbers
    /// </summary>
    /// <param name="input">The string to remove the prefix from.</param>
    /// <returns>The string without the prefix.</returns>
    private static string StripLeadingNonDigits(string input)
    {
        if(string.IsNullOrEmpty(input))
        {
            return input;
        }

        int index = 0;

        // Example: "ver10.2" gives index 3 and returns "10.2"; a string with no digits returns
        // empty.
        while (index < input.Length && !char.IsDigit(input[index]))
        {
            index++;
        }

        return index < input.Length ? input[index..] : string.Empty;
    }

    /// <summary>
    /// A method to compare the Semantic Version to another.
    /// </summary>
    /// <param name="other">The other object to compare against</param>
    /// <returns>1 if this SemVer is greater than the other, -1 if less, 0 if equal.</returns>
    public int CompareTo(SemVer? other)
    {
        if (other == null)
        {
            return 1;
        }

        int majorComparison = Major.CompareTo(other.Major);
        if (majorComparison != 0)
        {
            return majorComparison;
        }

        int minorComparison = Minor.CompareTo(other.Minor);
        if (minorComparison != 0)
        {
            return minorComparison;
        }

        int patchComparison = Patch.CompareTo(other.Patch);
        return patchComparison != 0 ? patchComparison : Build.CompareTo(other.Build);
    }

    /// <summary>
    /// A method that implements the CompareTo method for version structures.
    /// </summary>
    /// <param name="obj">The other object to compare against</param>
    /// <returns>1 if this SemVer is greater than the other, -1 if less, 0 if equal.</returns> 
    int IComparable.CompareTo(object? obj)
    {
        return obj switch
        {
            null => 1,
            SemVer semVer => CompareTo(semVer),
            _ => throw new ArgumentException("Object must be of type SemVer.", nameof(obj)),
        };
    }

    [GeneratedRegex(@"\D+")]
    private static partial Regex NonDigitsRegex();
}
