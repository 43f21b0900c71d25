/*
 * Each DbSet is the table that one repository in Repositories.cs works on, so joins across
 * modules, such as store users with stores, run as a single query. The options are those
 * registered by AddDbContext with SQLite in the module class.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.TaldeTia.AICharacter.Character;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.AIStudy.VipCard;
using QuaviNia.TaldeTia.FileSystem.File;
using QuaviNia.TaldeTia.Site.Common;
using QuaviNia.TaldeTia.Site.Site;
using QuaviNia.TaldeTia.Site.User;
using QuaviNia.TaldeTia.Store.Store;

namespace QuaviNia.TaldeTia.AIStudy.EntityFrameworkCore;

/// <summary>
/// The tables of this module and those of the other modules that it reads, in one database.
/// </summary>
public class AIStudyDbContext : DbContext
{
    /// <summary>
    /// The typed options let the container build this context; the provider and connection are
    /// chosen where the context is registered.
    /// </summary>
    public AIStudyDbContext(DbContextOptions<AIStudyDbContext> options)
        : base(options)
    {
    }

    public DbSet<Tests> Tests { get; set; }
    public DbSet<Questions> Questions { get; set; }
    public DbSet<TestItems> TestItems { get; set; }
    public DbSet<TestResult> TestResult { get; set; }
    public DbSet<TestShows> TestShows { get; set; }
    public DbSet<TestCategories> TestCategories { get; set; }
    public DbSet<TestTags> TestTags { get; set; }
    public DbSet<UserTests> UserTests { get; set; }
    public DbSet<UserTestStatistics> UserTestStatistics { get; set; }
    public DbSet<UserTestCategoryStatistics> UserTestCategoryStatistics { get; set; }
    public DbSet<UserTestCategoryWeekStatistics> UserTestCategoryWeekStatistics { get; set; }
    public DbSet<EvaluateTests> EvaluateTests { get; set; }
    public DbSet<CategoryLevels> CategoryLevels { get; set; }
    public DbSet<StoreTests> StoreTests { get; set; }
    public DbSet<PasswordCards> PasswordCards { get; set; }
    public DbSet<Categories> Categories { get; set; }
    /// <summary>
    /// By EF Core convention a table takes its DbSet property's name unless the entity is
    /// configured otherwise, so IdentityUser rows live in Users.
    /// </summary>
    public DbSet<IdentityUser> Users { get; set; }
    public DbSet<Files> Files { get; set; }
    public DbSet<Timbres> Timbres { get; set; }
    public DbSet<ThirdPartyAppConfigs> ThirdPartyAppConfigs { get; set; }
    public DbSet<Stores> Stores { get; set; }
    public DbSet<StoreUsers> StoreUsers { get; set; }
}
