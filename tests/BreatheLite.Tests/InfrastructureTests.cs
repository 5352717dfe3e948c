/*
 * Runs the EF Core migrations on a new SQLite file, then checks that every mapped entity has its
 * table and that the seed rows for particle densities and the default settings template are
 * present.
 */
using BreatheLite.Infrastructure.Repositories;
using Jalmebex.Particulates.Enums;
using Microsoft.EntityFrameworkCore;
using XdOnePlusComms.Enums;
using Xunit;

namespace BreatheLite.Tests;

// BreatheLite.Infrastructure's database as MauiProgram starts it: Database.Migrate() on a fresh file.
public class InfrastructureTests
{
    [Fact]
    public void Migrate_on_a_fresh_file_creates_every_table_and_the_seeds()
    {
        // A new GUID name means the migrations always start from an empty database.
        string file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db");
        using var dbContext = new SqliteDbContext(new DbContextOptionsBuilder<SqliteDbContext>().UseSqlite($"Data Source={file}").Options);

        dbContext.Database.Migrate();

        // SqlQueryRaw<string> maps a scalar from a column named Value, hence the alias.
        var tables = dbContext.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
        Assert.All(dbContext.Model.GetEntityTypes(), e => Assert.Contains(e.GetTableName(), tables));
        Assert.Equal(["Default", "Flour Dust", "Metal Fabrication", "Stone", "Wood"], dbContext.ParticleDensities.Select(p => p.Name).OrderBy(n => n).ToList());
        var template = Assert.Single(dbContext.DeviceSettingsTemplates);
        Assert.Equal(("Default", OperatingMode.Normal, PmSizes.PM10, Units.µg_m3), (template.Name, template.OperatingMode, template.PmSize, template.Units));
    }
}
