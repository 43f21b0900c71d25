using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.AIStudy
{
    public class AIStudyDomainModule : AbpModule
    {
    }
}

namespace QuaviNia.TaldeTia.AIStudy.Localization
{
    /// <summary>
    /// The localization resource of the AIStudy module.
    /// </summary>
    public class AIStudyResource
    {
    }
}
