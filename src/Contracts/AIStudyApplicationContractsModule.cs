/*
 * Declares the AIStudy contracts ABP module, which is empty and has no dependencies.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.AIStudy;

public class AIStudyApplicationContractsModule : AbpModule
{
}
