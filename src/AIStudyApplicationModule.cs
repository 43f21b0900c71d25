/*
 * Wires the AIStudy application layer into the ABP module graph and registers its AutoMapper-based
 * object mapping while services are configured.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.AutoMapper;
using Volo.Abp.Application;
using Volo.Abp.Modularity;
using QuaviNia.TaldeTia.AI;
using QuaviNia.TaldeTia.AICharacter;
using QuaviNia.TaldeTia.FileSystem;
using QuaviNia.TaldeTia.Store;
using QuaviNia.TaldeTia.UserRelation;

namespace QuaviNia.TaldeTia.AIStudy;

[DependsOn(
    typeof(AIStudyDomainModule),
    typeof(AIStudyApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule),
    typeof(AIApplicationModule),
    typeof(FileSystemApplicationModule),
    typeof(UserRelationApplicationModule),
    typeof(AICharacterApplicationModule),
    typeof(StoreApplicationModule)
)]
public class AIStudyApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Gives this module its own object-mapper context, which is the one AIStudyAppService
        // selects through ObjectMapperContext.
        context.Services.AddAutoMapperObjectMapper<AIStudyApplicationModule>();
        // Scans this module's assembly for AutoMapper profiles. Passing validate: false skips
        // configuration validation, so the MemberList.Source checks are not enforced at
        // registration.
        Configure<AbpAutoMapperOptions>(options => { options.AddMaps<AIStudyApplicationModule>(validate: false); });
    }
}
