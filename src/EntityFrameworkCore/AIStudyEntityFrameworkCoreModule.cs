using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.AIStudy.EntityFrameworkCore;

/// <summary>
/// Keeps the data in the SQLite database of the connection string Default; the schema is created
/// at start.
/// </summary>
[DependsOn(typeof(AIStudyDomainModule), typeof(AbpEntityFrameworkCoreModule))]
public class AIStudyEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
        context.Services.AddDbContext<AIStudyDbContext>(options => options.UseSqlite(connectionString));
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        using var scope = context.ServiceProvider.CreateScope();
        scope.ServiceProvider.GetRequiredService<AIStudyDbContext>().Database.EnsureCreated();
    }
}
