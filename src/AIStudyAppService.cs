/*
 * Base class for this module's application services; its constructor points inherited localization
 * at AIStudyResource and object mapping at AIStudyApplicationModule's mapper.
 */
using QuaviNia.TaldeTia.AIStudy.Localization;
using Volo.Abp.Application.Services;

namespace QuaviNia.TaldeTia.AIStudy;

/* Inherit your application services from this class.
 */
public abstract class AIStudyAppService : ApplicationService
{
    protected AIStudyAppService()
    {
        LocalizationResource = typeof(AIStudyResource);
        ObjectMapperContext = typeof(AIStudyApplicationModule);
    }
}
