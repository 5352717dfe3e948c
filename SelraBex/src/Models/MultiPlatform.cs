/*
 * Works out, once per process, where the application's folders and files live on the running
 * operating system, and makes sure the main and data folders exist. The static constructor runs
 * before any member is first used. It records the platform name and fills the readonly paths under
 * a folder named after AppName. On Windows that folder sits in the machine-wide common application
 * data folder, and on macOS and Linux in the per-user local application data folder. Callers then
 * read the paths as fixed values for the rest of the run.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SelraBex.Models
{
    public static class MultiPlatform
    {
        public const string AppName = "SelraBex";
        public static readonly string LicensePath = string.Empty;
        public static readonly string SettingsPath = string.Empty;
        public static readonly string FirmwareFilePath = string.Empty;
        public static readonly string DataFilePath = string.Empty;
        public static readonly string DatabaseFilePath = string.Empty;
        public static readonly string FolderPath = string.Empty;
        public static readonly string LogFilePath = string.Empty;

        public static readonly string OperatingSystem = string.Empty;

        static MultiPlatform()
        {
            // Windows paths use backslash separators and the CommonApplicationData folder, which
            // is shared by all users. For example, with that folder at C:\ProgramData, the log
            // becomes C:\ProgramData\SelraBex\log.txt.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                OperatingSystem = OSPlatform.Windows.ToString();
                // configuration paths for each operating system
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName + "\\";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName + "\\log.txt";
                // DataFilePath ends with a separator, and FirmwareFilePath below is that folder
                // plus firmware.tdfu, so the two must be changed together.
                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName + "\\Data\\";
                FirmwareFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName + "\\Data\\firmware.tdfu";
                // This is the same layout written with interpolation, and it names the database
                // file after AppName, giving SelraBex.db in the application folder.
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\{AppName}\\{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName + "\\license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + AppName + "\\settings.json";
            }

            // macOS and Linux use forward slashes and the per-user LocalApplicationData folder, so
            // each user gets separate settings, license and log files.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                OperatingSystem = OSPlatform.OSX.ToString();
                // configuration paths for each operating system
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/log.txt";
                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/Data/";
                FirmwareFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/Data/firmware.tdfu";
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/{AppName}/{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/settings.json";
            }

            // The Linux branch builds the same paths as the macOS branch. The checks are separate
            // ifs rather than else-if, so every one of them is evaluated.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                OperatingSystem = OSPlatform.Linux.ToString();
                // configuration paths for each operating system
                FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/";
                LogFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/log.txt";
                DataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/Data/";
                FirmwareFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/Data/firmware.tdfu";
                DatabaseFilePath = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}/{AppName}/{AppName}.db";
                LicensePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/license.json";
                SettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + AppName + "/settings.json";
            }

            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists, so a later start leaves existing content in place. The Data folder
            // lies inside the main one.
            _ = Directory.CreateDirectory(FolderPath); // for application main folder
            _ = Directory.CreateDirectory(DataFilePath); // for application data folder
        }
    }
}
