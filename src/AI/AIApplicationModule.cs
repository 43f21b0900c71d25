/*
 * Declares an ABP module with no dependencies and no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.AI;

public class AIApplicationModule : AbpModule
{
}
