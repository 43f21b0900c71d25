/*
 * Application service that receives the category-level repository through its constructor and
 * keeps it in a field; it declares no methods of its own.
 */
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Site;
using QuaviNia.TaldeTia.AIStudy.Test;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class CategoryLevelsAppService : AIStudyAppService, ICategoryLevelsAppService
    {
        private readonly ICategoryLevelsRepository _categoryLevelsRepository;
        public CategoryLevelsAppService(ICategoryLevelsRepository categoryLevelsRepository)
        {
            _categoryLevelsRepository = categoryLevelsRepository;
        }
    }
}
