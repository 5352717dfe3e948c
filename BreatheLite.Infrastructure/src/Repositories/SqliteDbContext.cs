/*
 * Describes the app's local SQLite database for Entity Framework Core by exposing one table set
 * per model type and declaring keys, lookup indexes, required columns and seed rows. When no
 * options are supplied from outside, OnConfiguring falls back to a database file at
 * MultiPlatform.DatabaseFilePath. OnModelCreating runs once when the model is built, and EF Core
 * caches that model, so its seed rows reach the file only when the schema is created or migrated.
 */
using Microsoft.EntityFrameworkCore;
using BreatheLite.Core.Models;

namespace BreatheLite.Infrastructure.Repositories;

/// <summary>
/// Each DbSet below maps to one table; the context is a unit of work, so changes stay in memory
/// until SaveChanges.
/// </summary>
public class SqliteDbContext : DbContext
{
    /// <summary>
    /// The null! initialisers only quiet nullable warnings, because the DbContext base constructor
    /// assigns these set properties.
    /// </summary>
    public DbSet<Alarm> Alarms { get; set; } = null!;
    public DbSet<AppVersionInfo> AppVersionInfo { get; set; } = null!;
    public DbSet<Audit> Audits { get; set; } = null!;
    public DbSet<ComplianceCheck> ComplianceChecks { get; set; } = null!;
    public DbSet<XdOneDevice> Devices { get; set; } = null!;
    public DbSet<DeviceEvent> Events { get; set; } = null!;
    public DbSet<Telemetry> Telemetries { get; set; } = null!;
    public DbSet<ParticleDensity> ParticleDensities { get; set; } = null!;
    public DbSet<InCabTest> InCabTests { get; set; } = null!;
    public DbSet<ChartAnnotation> ChartAnnotations { get; set; } = null!;
    public DbSet<ShiftSummary> ShiftSummaries { get; set; } = null!;
    public DbSet<AppNotification> AppNotifications { get; set; } = null!;
    public DbSet<DeviceSettingsTemplate> DeviceSettingsTemplates { get; set; } = null!;
    public DbSet<XdOneVideo> XdOneVideos { get; set; } = null!;
    public DbSet<TelemetryRecord> TelemetryRecords { get; set; } = null!;

    /// <summary>
    /// Used when the context is built directly, so OnConfiguring must supply the connection.
    /// </summary>
    public SqliteDbContext()
    {
    }

    /// <summary>
    /// Options passed here mark the builder as configured, which makes OnConfiguring skip its
    /// file-path fallback.
    /// </summary>
    public SqliteDbContext(DbContextOptions<SqliteDbContext> options)
        : base(options)
    {
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // Without this check, a provider chosen by the caller, such as another connection string,
        // would be replaced.
        if (!optionsBuilder.IsConfigured)
        {
            optionsBuilder.UseSqlite($"Data Source={MultiPlatform.DatabaseFilePath}");
        }
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // HasIndex without IsUnique creates non-unique indexes, so many rows may share one Serial,
        // type or timestamp; these indexes speed up per-device and time-range filters.
        modelBuilder.Entity<Alarm>().HasKey(k => k.Id);
        modelBuilder.Entity<Alarm>().HasIndex(i => i.Serial);
        modelBuilder.Entity<Alarm>().HasIndex(i => i.AlarmType);
        modelBuilder.Entity<Alarm>().HasIndex(i => i.StartTimestamp);

        modelBuilder.Entity<Audit>().HasKey(k => k.Id);
        modelBuilder.Entity<Audit>().HasIndex(i => i.Serial);
        modelBuilder.Entity<Audit>().HasIndex(i => i.Timestamp);

        modelBuilder.Entity<ComplianceCheck>().HasKey(k => k.Id);
        modelBuilder.Entity<ComplianceCheck>().HasIndex(i => i.Serial);

        modelBuilder.Entity<XdOneDevice>().HasKey(k => k.Id);
        modelBuilder.Entity<XdOneDevice>().HasIndex(i => i.Serial);

        modelBuilder.Entity<DeviceEvent>().HasKey(k => k.Id);
        modelBuilder.Entity<DeviceEvent>().HasIndex(i => i.Serial);
        modelBuilder.Entity<DeviceEvent>().HasIndex(i => i.EventType);
        modelBuilder.Entity<DeviceEvent>().HasIndex(i => i.Timestamp);

        modelBuilder.Entity<ShiftSummary>().HasKey(k => k.Id);
        modelBuilder.Entity<ShiftSummary>().HasIndex(i => i.Serial);
        modelBuilder.Entity<ShiftSummary>().HasIndex(i => i.StartTime);

        modelBuilder.Entity<Telemetry>().HasKey(k => k.Id);
        modelBuilder.Entity<Telemetry>().HasIndex(i => i.Serial);
        modelBuilder.Entity<Telemetry>().HasIndex(i => i.Timestamp);

        modelBuilder.Entity<InCabTest>().HasKey(k => k.Id);
        modelBuilder.Entity<InCabTest>().HasIndex(k => k.Serial);
        modelBuilder.Entity<InCabTest>().HasIndex(k => k.Start);

        modelBuilder.Entity<XdOneVideo>().HasKey(k => k.Id);
        // This entity names its serial and time columns SerialNo and TimeStamp, unlike Serial and
        // Timestamp elsewhere; queries must use these names.
        modelBuilder.Entity<XdOneVideo>().HasIndex(k => k.SerialNo);
        modelBuilder.Entity<XdOneVideo>().HasIndex(k => k.TimeStamp);

        modelBuilder.Entity<ChartAnnotation>().HasKey(k => k.Id);
        modelBuilder.Entity<ChartAnnotation>().HasIndex(k => k.Serial);
        modelBuilder.Entity<ChartAnnotation>().HasIndex(k => k.TestId);

        modelBuilder.Entity<AppVersionInfo>(entity =>
        {
            // IsRequired makes these columns NOT NULL, so saving a row with a null version string
            // fails at the database.
            entity.HasKey(e => e.Id);
            // SQLite does not enforce text length, so the limit of 50 is recorded in the model
            // rather than checked on insert.
            entity.Property(e => e.LastSeenVersion).IsRequired().HasMaxLength(50);
            entity.Property(e => e.LastSeenAt).IsRequired();
            entity.Property(e => e.FirstRunAt).IsRequired();
            entity.HasIndex(e => e.LastSeenAt);
        });

        modelBuilder.Entity<ParticleDensity>().HasKey(k => k.Id);
        modelBuilder.Entity<ParticleDensity>().HasIndex(k => k.Name);

        // This is the second configuration of ParticleDensity; EF Core merges it with the key and
        // index set just above.
        modelBuilder.Entity<ParticleDensity>(entity =>
        {
            // Seed rows need explicit keys, and these fixed Guids let migrations recognise the
            // rows; changing an Id turns into a delete plus insert. UserDefined = false marks
            // these rows as built in.
            entity.HasData(
                new ParticleDensity { Id = Guid.Parse("78a30c1f-cf74-4d41-ac60-64f01f0e785d"), Name = "Default", Value = 1.0f, UserDefined = false },
                new ParticleDensity { Id = Guid.Parse("f61cae72-cbc6-4403-8dde-d0d5d0484862"), Name = "Stone", Value = 2.7f, UserDefined = false },
                new ParticleDensity { Id = Guid.Parse("ddb8393f-ec45-441f-a9cc-aeefbca256cf"), Name = "Wood", Value = 0.85f, UserDefined = false },
                new ParticleDensity { Id = Guid.Parse("9f85f37a-35f6-436a-a9d5-de0e6b59f437"), Name = "Metal Fabrication", Value = 5.2f, UserDefined = false },
                new ParticleDensity { Id = Guid.Parse("48e0c2fb-bec2-4410-813e-cbb8a18a63fa"), Name = "Flour Dust", Value = 0.8f, UserDefined = false }
            );
        });

        modelBuilder.Entity<AppNotification>().HasKey(k => k.Id);
        modelBuilder.Entity<AppNotification>().HasIndex(i => i.Serial);
        modelBuilder.Entity<AppNotification>().HasIndex(i => i.NotificationType);
        modelBuilder.Entity<AppNotification>().HasIndex(i => i.Timestamp);

        modelBuilder.Entity<DeviceSettingsTemplate>().HasKey(k => k.Id);
        modelBuilder.Entity<DeviceSettingsTemplate>().HasIndex(k => k.Name);

        modelBuilder.Entity<DeviceSettingsTemplate>(entity =>
        {
            // Seeds one template named Default with the same fixed-key rule as the densities. Its
            // ParticleDensity is a plain float of 1.65 on the template, separate from the seeded
            // density rows.
            entity.HasData(
                new DeviceSettingsTemplate
                {
                    Id = Guid.Parse("019975a4-ffe5-7092-8c40-24cdc22596a4"),
                    Name = "Default",
                    Model = XdOnePlusComms.Enums.XdOneModels.XdOnePlus,
                    TwaPeriod = 480,
                    StelPeriod = 15,
                    StelThreshold = 100.0f,
                    TwaThreshold = 100.0f,
                    LogRate = 10,
                    OperatingMode = XdOnePlusComms.Enums.OperatingMode.Normal,
                    PmSize = XdOnePlusComms.Enums.PmSizes.PM10,
                    ParticleDensity = 1.65f,
                    Units = Jalmebex.Particulates.Enums.Units.µg_m3,
                    MinimumShiftTime = 240,
                    FirmwareVersion = "1.0.0"
                }
            );
        });

        // SerialNo, UtcDate and LocalDate each get their own index, so a filter on one date column
        // alone can use an index.
        modelBuilder.Entity<TelemetryRecord>().HasKey(k => k.Id);
        modelBuilder.Entity<TelemetryRecord>().HasIndex(i => i.SerialNo);
        modelBuilder.Entity<TelemetryRecord>().HasIndex(i => i.UtcDate);
        modelBuilder.Entity<TelemetryRecord>().HasIndex(i => i.LocalDate);
    }
}
