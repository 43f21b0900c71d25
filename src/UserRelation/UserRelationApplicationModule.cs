/*
 * An empty ABP module that adds no services and no configuration of its own.
 */
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.UserRelation;

public class UserRelationApplicationModule : AbpModule
{
}
