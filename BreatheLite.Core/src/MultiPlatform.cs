/*
 * Works out, once per process, where the app keeps its files on the current platform and makes
 * sure those folders exist. The static constructor fills every path from the user's home folder or
 * the common application data folder, then creates the directory paths. The remaining fields name
 * files inside those directories. Callers read the fields directly, and no call order is needed,
 * because the runtime runs the constructor before any member is first used.
 */
using System.Diagnostics;

namespace BreatheLite.Core.Models;

public static class MultiPlatform
{
    /// <summary>
    /// Only the database path is built from this constant. Every other path spells the folder name
    /// out literally, so changing it moves only the database.
    /// </summary>
    public const string AppName = "BreatheLite";

    public static readonly string LicensePath;
    public static readonly string SettingsPath;
    public static readonly string DataFilePath;
    public static readonly string DatabaseFilePath;
    public static readonly string FirmwarePath;
    public static readonly string FolderPath;
    public static readonly string LogFilePath;
    public static readonly string LogFolderPath;
    /// <summary>
    /// Holds a platform label: Windows, Mac, MacCatalyst or Linux. It shares its name with the
    /// System.OperatingSystem type, so the checks below must use the fully qualified type name.
    /// </summary>
    public static readonly string OperatingSystem;
    public static readonly string VideoPath;

    static MultiPlatform()
    {
        // Each field starts as an empty string. If no check matches, or an exception is caught,
        // the unassigned paths read as empty rather than null.
        LicensePath = string.Empty;
        SettingsPath = string.Empty;
        DataFilePath = string.Empty;
        DatabaseFilePath = string.Empty;
        FirmwarePath = string.Empty;
        FolderPath = string.Empty;
        LogFilePath = string.Empty;
        LogFolderPath = string.Empty;
        OperatingSystem = string.Empty;
        VideoPath = string.Empty;

        try
        {
            // The four checks are separate if statements, not an else-if chain. If more than one
            // reported true, the later block would overwrite the earlier block's values.
            if (System.OperatingSystem.IsWindows())
            {
                OperatingSystem = "Windows";
                // Directory paths end with a separator and file paths do not, so a file name can
                // be appended to a directory path directly.
                FolderPath =
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BreatheLite\";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                              @"\BreatheLite\Logs\log.txt";
                LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                @"\BreatheLite\Logs\";

                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\BreatheLite\Data\";
                // Gives the same result as the literal form: a common data folder of
                // C:\ProgramData yields C:\ProgramData\BreatheLite\BreatheLite.db.
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\{AppName}\\{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                              @"\BreatheLite\license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                               @"\BreatheLite\settings.json";
                FirmwarePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                               @"\BreatheLite\Firmware\";
                VideoPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                            @"\BreatheLite\Videos\";
            }

            if (System.OperatingSystem.IsMacOS())
            {
                OperatingSystem = "Mac";
                // On macOS and Linux the folder sits in the home directory with a leading dot.
                // With a home of /home/u, the settings file is /home/u/.BreatheLite/settings.json.
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/.BreatheLite/";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                              @"/.BreatheLite/Logs/log.txt";
                LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                                @"/.BreatheLite/Logs/";

                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/.BreatheLite/Data/";
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)}/.{AppName}/{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                              @"/.BreatheLite/license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                               @"/.BreatheLite/settings.json";
                FirmwarePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                               @"/.BreatheLite/Firmware/";
                VideoPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                            @"/.BreatheLite/Videos/";
            }

            if (System.OperatingSystem.IsMacCatalyst())
            {
                OperatingSystem = "MacCatalyst";
                // Mac Catalyst uses the same home-directory base but drops the leading dot from
                // the folder name.
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                             @"/BreatheLite/";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                              @"/BreatheLite/Logs/log.txt";
                LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                                @"/BreatheLite/Logs/";

                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/BreatheLite/Data/";
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)}/{AppName}/{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                              @"/BreatheLite/license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                               @"/BreatheLite/settings.json";
                FirmwarePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                               @"/BreatheLite/Firmware/";
                VideoPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"/BreatheLite/Videos/";
            }

            if (System.OperatingSystem.IsLinux())
            {
                OperatingSystem = "Linux";
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                             @"/.BreatheLite/";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                              @"/.BreatheLite/Logs/log.txt";
                LogFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                                @"/.BreatheLite/Logs/";

                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                                 @"/.BreatheLite/Data/";
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)}/.{AppName}/{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                              @"/.BreatheLite/license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                               @"/.BreatheLite/settings.json";
                FirmwarePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                               @"/.BreatheLite/Firmware/";
                VideoPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) +
                            @"/.BreatheLite/Videos/";
            }

            // CreateDirectory also creates missing parent folders and does nothing when a folder
            // already exists, so later starts just find the folders in place. The file paths live
            // under FolderPath or LogFolderPath, which covers their parents. If no platform
            // matched, FolderPath is empty, CreateDirectory throws, and control jumps to the
            // catch.
            Directory.CreateDirectory(FolderPath);
            Directory.CreateDirectory(DataFilePath);
            Directory.CreateDirectory(FirmwarePath);
            Directory.CreateDirectory(VideoPath);
            Directory.CreateDirectory(LogFolderPath);

            // Debug.WriteLine is compiled only into builds that define DEBUG, so these lines print
            // nothing in release builds.
            Debug.WriteLine(OperatingSystem);
            Debug.WriteLine(VideoPath);
        }
        catch (Exception e)
        {
            // Catching here stops the type initializer from failing, which would make every later
            // access to this class throw. Fields assigned before the exception keep their values,
            // and the rest stay empty.
            Console.WriteLine(e.Message);
        }
    }
}
