/*
 * Builds the whole SQLite schema for EF Core from an empty database. Up creates fifteen tables,
 * seeds one settings template and five density rows into two of them, and then adds single-column
 * indexes for lookups. Down drops the same fifteen tables. Every table has a Guid primary key
 * stored as TEXT, and every column is non-nullable with no database default, so each insert must
 * supply every value. No table declares a foreign key, so values shared between tables, such as a
 * device serial, are never checked by the database.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace BreatheLite.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The type strings are SQLite storage classes: Guid and DateTime go to TEXT, int and
            // bool to INTEGER, and float and double to REAL. AlarmType, PmSize and Units hold
            // integer codes, so changing what a number stands for in code would reinterpret alarms
            // already saved.
            migrationBuilder.CreateTable(
                name: "Alarms",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AlarmType = table.Column<int>(type: "INTEGER", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    StartTimestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndTimestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    PmSize = table.Column<int>(type: "INTEGER", nullable: false),
                    Threshold = table.Column<float>(type: "REAL", nullable: false),
                    Value = table.Column<float>(type: "REAL", nullable: false),
                    Units = table.Column<int>(type: "INTEGER", nullable: false),
                    Latitude = table.Column<float>(type: "REAL", nullable: false),
                    Longitude = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    // The Guid Id is the only key, and nothing makes Serial or StartTimestamp
                    // unique, so two alarms with the same serial and start time can both be
                    // stored.
                    table.PrimaryKey("PK_Alarms", x => x.Id);
                });

            // IsRead is a bool stored as INTEGER, so EF Core writes it as 0 or 1. NotificationType
            // is an integer code with its own index, created further down.
            migrationBuilder.CreateTable(
                name: "AppNotifications",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    NotificationType = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    Message = table.Column<string>(type: "TEXT", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    IsRead = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppNotifications", x => x.Id);
                });

            // LastSeenVersion is the only column in this schema given a maxLength (50), but its
            // declared type is plain TEXT and SQLite does not check length, so the database itself
            // would still store a longer string.
            migrationBuilder.CreateTable(
                name: "AppVersionInfo",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    LastSeenVersion = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    LastSeenAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FirstRunAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppVersionInfo", x => x.Id);
                });

            // Parameter, Original and New are uint values. SQLite INTEGER is a signed 64-bit type,
            // so the full uint range up to 4294967295 fits without wrapping to a negative number.
            migrationBuilder.CreateTable(
                name: "Audits",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Parameter = table.Column<uint>(type: "INTEGER", nullable: false),
                    Original = table.Column<uint>(type: "INTEGER", nullable: false),
                    New = table.Column<uint>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Audits", x => x.Id);
                });

            // TestId is indexed but has no foreign-key constraint, so the database never checks it
            // against any other table's Id. Deleting the row it points at leaves the annotations
            // in place.
            migrationBuilder.CreateTable(
                name: "ChartAnnotations",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    TestId = table.Column<Guid>(type: "TEXT", nullable: false),
                    X = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Y = table.Column<double>(type: "REAL", nullable: false),
                    Text = table.Column<string>(type: "TEXT", nullable: false),
                    Ax = table.Column<double>(type: "REAL", nullable: false),
                    Ay = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ChartAnnotations", x => x.Id);
                });

            // Each check row holds only a serial, a PmSize code, a time and an integer Result.
            // Only Serial gets an index here, not Timestamp or Result.
            migrationBuilder.CreateTable(
                name: "ComplianceChecks",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    PmSize = table.Column<int>(type: "INTEGER", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Result = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ComplianceChecks", x => x.Id);
                });

            // One row holds both live device state (Connected, BatteryLevel,
            // FirmwareUpdateAvailable) and the device's settings. The settings block from
            // TwaPeriod to MinimumShiftTime, plus Model and FirmwareVersion, has the same names
            // and types as DeviceSettingsTemplates. BatteryLevel is a byte, so it ranges 0 to 255.
            // LastComplianceCheck is non-nullable, so a device never checked still needs some
            // DateTime value.
            migrationBuilder.CreateTable(
                name: "Devices",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Model = table.Column<int>(type: "INTEGER", nullable: false),
                    ComPort = table.Column<string>(type: "TEXT", nullable: false),
                    Connected = table.Column<bool>(type: "INTEGER", nullable: false),
                    Archived = table.Column<bool>(type: "INTEGER", nullable: false),
                    FirmwareVersion = table.Column<string>(type: "TEXT", nullable: false),
                    FirmwareUpdateAvailable = table.Column<bool>(type: "INTEGER", nullable: false),
                    BatteryLevel = table.Column<byte>(type: "INTEGER", nullable: false),
                    LastComplianceCheck = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TwaPeriod = table.Column<uint>(type: "INTEGER", nullable: false),
                    StelPeriod = table.Column<uint>(type: "INTEGER", nullable: false),
                    StelThreshold = table.Column<float>(type: "REAL", nullable: false),
                    TwaThreshold = table.Column<float>(type: "REAL", nullable: false),
                    LogRate = table.Column<ushort>(type: "INTEGER", nullable: false),
                    OperatingMode = table.Column<int>(type: "INTEGER", nullable: false),
                    PmSize = table.Column<int>(type: "INTEGER", nullable: false),
                    ParticleDensity = table.Column<float>(type: "REAL", nullable: false),
                    Units = table.Column<int>(type: "INTEGER", nullable: false),
                    MinimumShiftTime = table.Column<ushort>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Devices", x => x.Id);
                });

            // Carries the same settings columns as Devices but no Serial, so a template is not
            // tied to any one device. Name, rather than Serial, is the indexed lookup column.
            migrationBuilder.CreateTable(
                name: "DeviceSettingsTemplates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Model = table.Column<int>(type: "INTEGER", nullable: false),
                    FirmwareVersion = table.Column<string>(type: "TEXT", nullable: false),
                    TwaPeriod = table.Column<uint>(type: "INTEGER", nullable: false),
                    StelPeriod = table.Column<uint>(type: "INTEGER", nullable: false),
                    StelThreshold = table.Column<float>(type: "REAL", nullable: false),
                    TwaThreshold = table.Column<float>(type: "REAL", nullable: false),
                    LogRate = table.Column<ushort>(type: "INTEGER", nullable: false),
                    OperatingMode = table.Column<int>(type: "INTEGER", nullable: false),
                    PmSize = table.Column<int>(type: "INTEGER", nullable: false),
                    ParticleDensity = table.Column<float>(type: "REAL", nullable: false),
                    Units = table.Column<int>(type: "INTEGER", nullable: false),
                    MinimumShiftTime = table.Column<ushort>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceSettingsTemplates", x => x.Id);
                });

            // Result and Error are non-nullable TEXT, so an event without an error must still
            // store a string rather than null.
            migrationBuilder.CreateTable(
                name: "Events",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    EventType = table.Column<int>(type: "INTEGER", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Result = table.Column<string>(type: "TEXT", nullable: false),
                    Error = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Events", x => x.Id);
                });

            // Start, End and Duration are stored separately, and nothing in the schema keeps
            // Duration consistent with the other two. Duration is an int here, while XdOneVideos
            // stores its Duration as a TimeSpan in TEXT.
            migrationBuilder.CreateTable(
                name: "InCabTests",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    PmSize = table.Column<int>(type: "INTEGER", nullable: false),
                    Start = table.Column<DateTime>(type: "TEXT", nullable: false),
                    End = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Duration = table.Column<int>(type: "INTEGER", nullable: false),
                    Minimum = table.Column<double>(type: "REAL", nullable: false),
                    Maximum = table.Column<double>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InCabTests", x => x.Id);
                });

            // UserDefined marks a row as added by the user rather than seeded. All five seed rows
            // inserted below have it set to false.
            migrationBuilder.CreateTable(
                name: "ParticleDensities",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    Value = table.Column<float>(type: "REAL", nullable: false),
                    UserDefined = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ParticleDensities", x => x.Id);
                });

            // Duration is split into MinutesDuration (ushort, 0 to 65535) and SecondsDuration
            // (byte, 0 to 255). Each of the four PM sizes has its own Stel and Twa column rather
            // than one row per size.
            migrationBuilder.CreateTable(
                name: "ShiftSummaries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    StartTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EndTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    MinutesDuration = table.Column<ushort>(type: "INTEGER", nullable: false),
                    SecondsDuration = table.Column<byte>(type: "INTEGER", nullable: false),
                    Pm1Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm25Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm425Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm10Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm1Twa = table.Column<float>(type: "REAL", nullable: false),
                    Pm25Twa = table.Column<float>(type: "REAL", nullable: false),
                    Pm425Twa = table.Column<float>(type: "REAL", nullable: false),
                    Pm10Twa = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ShiftSummaries", x => x.Id);
                });

            // One wide row per reading: four sizes times Live, Stel and Twa gives twelve float
            // columns, plus Tsp as a uint. The same four sizes appear as columns in
            // ShiftSummaries.
            migrationBuilder.CreateTable(
                name: "Telemetries",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Serial = table.Column<string>(type: "TEXT", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Pm1Live = table.Column<float>(type: "REAL", nullable: false),
                    Pm25Live = table.Column<float>(type: "REAL", nullable: false),
                    Pm425Live = table.Column<float>(type: "REAL", nullable: false),
                    Pm10Live = table.Column<float>(type: "REAL", nullable: false),
                    Pm1Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm25Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm425Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm10Stel = table.Column<float>(type: "REAL", nullable: false),
                    Pm1Twa = table.Column<float>(type: "REAL", nullable: false),
                    Pm25Twa = table.Column<float>(type: "REAL", nullable: false),
                    Pm425Twa = table.Column<float>(type: "REAL", nullable: false),
                    Pm10Twa = table.Column<float>(type: "REAL", nullable: false),
                    Tsp = table.Column<uint>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Telemetries", x => x.Id);
                });

            // UtcDate and LocalDate are both plain DateTime TEXT columns, so the schema itself
            // does not record which one is UTC; only the column names tell them apart. This table
            // uses SerialNo where most other tables use Serial.
            migrationBuilder.CreateTable(
                name: "TelemetryRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SerialNo = table.Column<string>(type: "TEXT", nullable: false),
                    UtcDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    LocalDate = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TelemetryRecords", x => x.Id);
                });

            // Matches the seven properties of the video model column for column. The model assigns
            // Id with Guid.CreateVersion7 in its initializer, and the column has no default, so
            // that client-side value is what gets stored. Duration goes to TEXT as a TimeSpan, and
            // FileSize goes to INTEGER as a long.
            migrationBuilder.CreateTable(
                name: "XdOneVideos",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SerialNo = table.Column<string>(type: "TEXT", nullable: false),
                    FilePath = table.Column<string>(type: "TEXT", nullable: false),
                    TimeStamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Duration = table.Column<TimeSpan>(type: "TEXT", nullable: false),
                    OriginalFileName = table.Column<string>(type: "TEXT", nullable: false),
                    FileSize = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_XdOneVideos", x => x.Id);
                });

            // Values pair with the columns array by position, not by the table's column order. So
            // LogRate gets 10, MinimumShiftTime 240, Model 1, OperatingMode 0, ParticleDensity
            // 1.65f, PmSize 3, StelPeriod 15u, StelThreshold 100f, TwaPeriod 480u, TwaThreshold
            // 100f and Units 0. Casts such as (ushort)10 and suffixes such as 15u make each
            // value's type match its column. The fixed Guid gives this row the same Id in every
            // database.
            migrationBuilder.InsertData(
                table: "DeviceSettingsTemplates",
                columns: new[] { "Id", "FirmwareVersion", "LogRate", "MinimumShiftTime", "Model", "Name", "OperatingMode", "ParticleDensity", "PmSize", "StelPeriod", "StelThreshold", "TwaPeriod", "TwaThreshold", "Units" },
                values: new object[] { new Guid("019975a4-ffe5-7092-8c40-24cdc22596a4"), "1.0.0", (ushort)10, (ushort)240, 1, "Default", 0, 1.65f, 3, 15u, 100f, 480u, 100f, 0 });

            // The object[,] array holds one row per line, which is why CA1814 is suppressed at the
            // top of the file. Each row follows the columns array: Id, Name, UserDefined, Value.
            // The five Name values are distinct, though the Name index does not require that.
            migrationBuilder.InsertData(
                table: "ParticleDensities",
                columns: new[] { "Id", "Name", "UserDefined", "Value" },
                values: new object[,]
                {
                    { new Guid("48e0c2fb-bec2-4410-813e-cbb8a18a63fa"), "Flour Dust", false, 0.8f },
                    { new Guid("78a30c1f-cf74-4d41-ac60-64f01f0e785d"), "Default", false, 1f },
                    { new Guid("9f85f37a-35f6-436a-a9d5-de0e6b59f437"), "Metal Fabrication", false, 5.2f },
                    { new Guid("ddb8393f-ec45-441f-a9cc-aeefbca256cf"), "Wood", false, 0.85f },
                    { new Guid("f61cae72-cbc6-4403-8dde-d0d5d0484862"), "Stone", false, 2.7f }
                });

            // Every CreateIndex here omits unique: true, so each index only speeds filtering and
            // ordering on its column and none rejects duplicate values. The indexes are built
            // after the seed inserts, so the seeded rows are included when each index is built.
            migrationBuilder.CreateIndex(
                name: "IX_Alarms_AlarmType",
                table: "Alarms",
                column: "AlarmType");

            migrationBuilder.CreateIndex(
                name: "IX_Alarms_Serial",
                table: "Alarms",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_Alarms_StartTimestamp",
                table: "Alarms",
                column: "StartTimestamp");

            migrationBuilder.CreateIndex(
                name: "IX_AppNotifications_NotificationType",
                table: "AppNotifications",
                column: "NotificationType");

            migrationBuilder.CreateIndex(
                name: "IX_AppNotifications_Serial",
                table: "AppNotifications",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_AppNotifications_Timestamp",
                table: "AppNotifications",
                column: "Timestamp");

            migrationBuilder.CreateIndex(
                name: "IX_AppVersionInfo_LastSeenAt",
                table: "AppVersionInfo",
                column: "LastSeenAt");

            migrationBuilder.CreateIndex(
                name: "IX_Audits_Serial",
                table: "Audits",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_Audits_Timestamp",
                table: "Audits",
                column: "Timestamp");

            migrationBuilder.CreateIndex(
                name: "IX_ChartAnnotations_Serial",
                table: "ChartAnnotations",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_ChartAnnotations_TestId",
                table: "ChartAnnotations",
                column: "TestId");

            migrationBuilder.CreateIndex(
                name: "IX_ComplianceChecks_Serial",
                table: "ComplianceChecks",
                column: "Serial");

            // Serial gets a plain index, so the database allows two Devices rows with the same
            // Serial; a one-row-per-serial rule would have to be kept in code.
            migrationBuilder.CreateIndex(
                name: "IX_Devices_Serial",
                table: "Devices",
                column: "Serial");

            // Name is indexed but not unique, so adding another template called Default succeeds,
            // and a lookup by that Name can then return more than one row.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSettingsTemplates_Name",
                table: "DeviceSettingsTemplates",
                column: "Name");

            migrationBuilder.CreateIndex(
                name: "IX_Events_EventType",
                table: "Events",
                column: "EventType");

            migrationBuilder.CreateIndex(
                name: "IX_Events_Serial",
                table: "Events",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_Events_Timestamp",
                table: "Events",
                column: "Timestamp");

            migrationBuilder.CreateIndex(
                name: "IX_InCabTests_Serial",
                table: "InCabTests",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_InCabTests_Start",
                table: "InCabTests",
                column: "Start");

            // The seeded Default density has Value 1, while the seeded template's ParticleDensity
            // is 1.65f. The template stores a plain number, not a reference to a ParticleDensities
            // row, so editing a density here does not change any template or device.
            migrationBuilder.CreateIndex(
                name: "IX_ParticleDensities_Name",
                table: "ParticleDensities",
                column: "Name");

            migrationBuilder.CreateIndex(
                name: "IX_ShiftSummaries_Serial",
                table: "ShiftSummaries",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_ShiftSummaries_StartTime",
                table: "ShiftSummaries",
                column: "StartTime");

            migrationBuilder.CreateIndex(
                name: "IX_Telemetries_Serial",
                table: "Telemetries",
                column: "Serial");

            migrationBuilder.CreateIndex(
                name: "IX_Telemetries_Timestamp",
                table: "Telemetries",
                column: "Timestamp");

            // UtcDate and LocalDate get separate indexes, so a range query on either column can
            // use its own index.
            migrationBuilder.CreateIndex(
                name: "IX_TelemetryRecords_LocalDate",
                table: "TelemetryRecords",
                column: "LocalDate");

            migrationBuilder.CreateIndex(
                name: "IX_TelemetryRecords_SerialNo",
                table: "TelemetryRecords",
                column: "SerialNo");

            migrationBuilder.CreateIndex(
                name: "IX_TelemetryRecords_UtcDate",
                table: "TelemetryRecords",
                column: "UtcDate");

            // The index name follows the column spelling SerialNo, unlike the Serial indexes on
            // the other tables.
            migrationBuilder.CreateIndex(
                name: "IX_XdOneVideos_SerialNo",
                table: "XdOneVideos",
                column: "SerialNo");

            // Indexing TimeStamp lets queries that filter or order videos by recording time use
            // the index instead of scanning every row.
            migrationBuilder.CreateIndex(
                name: "IX_XdOneVideos_TimeStamp",
                table: "XdOneVideos",
                column: "TimeStamp");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the fifteen tables in alphabetical order. Because no table has a foreign key,
            // the order has no dependencies to respect. SQLite removes each table's indexes and
            // seeded rows along with it, so Down needs no DropIndex or DeleteData calls.
            migrationBuilder.DropTable(
                name: "Alarms");

            migrationBuilder.DropTable(
                name: "AppNotifications");

            migrationBuilder.DropTable(
                name: "AppVersionInfo");

            migrationBuilder.DropTable(
                name: "Audits");

            migrationBuilder.DropTable(
                name: "ChartAnnotations");

            migrationBuilder.DropTable(
                name: "ComplianceChecks");

            migrationBuilder.DropTable(
                name: "Devices");

            migrationBuilder.DropTable(
                name: "DeviceSettingsTemplates");

            migrationBuilder.DropTable(
                name: "Events");

            migrationBuilder.DropTable(
                name: "InCabTests");

            migrationBuilder.DropTable(
                name: "ParticleDensities");

            migrationBuilder.DropTable(
                name: "ShiftSummaries");

            migrationBuilder.DropTable(
                name: "Telemetries");

            migrationBuilder.DropTable(
                name: "TelemetryRecords");

            // Dropping this table deletes the rows that record video file paths, but the files at
            // those paths are outside the database and this migration does not touch them.
            migrationBuilder.DropTable(
                name: "XdOneVideos");
        }
    }
}
