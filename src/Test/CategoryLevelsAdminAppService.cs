/*
 * Saves and lists a level value for each category in an admin area, using only the injected
 * repositories and manager, with no shared state between calls. InsertAsync creates or updates the
 * level record for a category: it looks the record up by category id, then either builds a new one
 * through the manager and inserts it, or sets the new level on the existing one and updates it.
 * GetPageAsync pages the categories of one channel, newest Sort first, and then fills in each
 * row's Level from the stored level records for the ids on that page.
 */
using System.Linq;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Site;
using System;
using System.Threading.Tasks;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class CategoryLevelsAdminAppService : AIStudyAppService, ICategoryLevelsAdminAppService
    {
        private readonly ICategoryLevelsRepository _categoryLevelsRepository;
        private readonly CategoryLevelsManager _categoryLevelsManager;
        private readonly ICategoriesRepository _categoriesRepository;
        public CategoryLevelsAdminAppService(ICategoryLevelsRepository categoryLevelsRepository, CategoryLevelsManager categoryLevelsManager, ICategoriesRepository categoriesRepository)
        {
            _categoryLevelsRepository = categoryLevelsRepository;
            _categoryLevelsManager = categoryLevelsManager;
            _categoriesRepository = categoriesRepository;
        }

        /// <summary>
        /// 栏目层级
        /// </summary>

        public async Task InsertAsync(CategoryLevelsCreateDto input)
        {
            // The lookup takes the first match only, so if two records share a CategoryId, just
            // one of them gets its level changed.
            var model = await _categoryLevelsRepository.FirstOrDefaultAsync(x => x.CategoryId == input.CategoryId).ConfigureAwait(false);
            if (model == null)
            {
                // The manager builds the entity and the repository saves it; skipping the insert
                // would leave the new level unsaved.
                model = await _categoryLevelsManager.CreateAsync(input.CategoryId, input.Level).ConfigureAwait(false);
                model = await _categoryLevelsRepository.InsertAsync(model).ConfigureAwait(false);
            }
            else
            {
                model.SetLevel(input.Level);
                model = await _categoryLevelsRepository.UpdateAsync(model).ConfigureAwait(false);
            }
        }

        public virtual async Task<PagedResultDto<CategoryLevelsPageResponseDto>> GetPageAsync(CategoryLevelsPageRequestDto input)
        {
            var response = new PagedResultDto<CategoryLevelsPageResponseDto>();
            var queryable = await _categoryLevelsRepository.GetQueryableAsync().ConfigureAwait(false);
            var pageRequest = new PagedAndSortedResultRequestDto();
            pageRequest.MaxResultCount = input.PageSize;
            // SkipCount comes from the request's own page arithmetic, so paging follows the
            // caller's page number rather than a raw offset.
            pageRequest.SkipCount = input.GetSkipCount();

            var categoriesQueryable = await _categoriesRepository.GetQueryableAsync().ConfigureAwait(false);

            var queryable_categories = categoriesQueryable.Where(categories => categories.ChannelId == input.ChannelId).OrderByDescending(categories => categories.Sort);
            // The total counts every category in the channel, including those with no level
            // record.
            var totalCount = queryable_categories.Count();

            var list = queryable_categories.PageBy(pageRequest).Select(x => new CategoryLevelsPageResponseDto()
            {
                Id=x.Id,
                ICO = x.ICO,
                Layer = x.Layer,
                ParentId = x.ParentId,
                Sort = x.Sort,
                Title = x.Title
            }).ToList();
            if (list != null && list.Any())
            {
                var categoryIds = list.Select(x => x.Id).ToList();
                // A single query loads the level records for every id on the page, so there is no
                // separate lookup for each row.
                var categoryLevels = await _categoryLevelsRepository.GetListAsync(x => categoryIds.Contains(x.CategoryId)).ConfigureAwait(false);
                if (categoryLevels != null && categoryLevels.Any())
                {
                    list.ForEach(x =>
                    {
                        // If a category has several level records, the first one in the loaded
                        // list supplies the Level; a category with none keeps the DTO's default
                        // value.
                        var ct = categoryLevels.FirstOrDefault(s => s.CategoryId == x.Id);
                        if (ct != null)
                        {
                            x.Level = ct.Level;
                        }
                    });
                }
            }
            response = new PagedResultDto<CategoryLevelsPageResponseDto>(totalCount, list);
            return response;
        }
    }
}
