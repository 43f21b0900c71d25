using QuaviNia.TaldeTia.AIStudy.EntityFrameworkCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.AIStudy.Host;

/// <summary>
/// The example host: the application services on the SQLite database, served over HTTP.
/// </summary>
[DependsOn(
    typeof(AIStudyApplicationModule),
    typeof(AIStudyEntityFrameworkCoreModule),
    typeof(AbpAspNetCoreMvcModule)
)]
public class AIStudyHostModule : AbpModule
{
}
