/*
 * Serves the admin side of per-user, per-category test statistics: it inserts a record built by
 * the manager and saved by the repository, and it returns a filtered, date-descending page for one
 * channel. The page query counts all matching rows before paging, then projects only the current
 * page into response DTOs. User names and category titles are filled in afterwards with one
 * batched lookup each against the user and category repositories, so the statistics query reads
 * only its own repository.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Site;
using QuaviNia.TaldeTia.Site.User;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// 用户测试分类统计表应用服务实现类（管理端）
    /// </summary>
    public class UserTestCategoryStatisticsAdminAppService : AIStudyAppService, IUserTestCategoryStatisticsAdminAppService
    {
        /// <summary>
        /// 用户测试分类统计表仓储
        /// </summary>
        private readonly IUserTestCategoryStatisticsRepository _userTestCategoryStatisticsRepository;

        /// <summary>
        /// 用户测试分类统计表管理器
        /// </summary>
        private readonly UserTestCategoryStatisticsManager _userTestCategoryStatisticsManager;

        /// <summary>
        /// 用户仓储
        /// </summary>
        private readonly IIdentityUserRepository _identityUserRepository;

        /// <summary>
        /// 分类仓储
        /// </summary>
        private readonly ICategoriesRepository _categoriesRepository;

        /// <summary>
        /// 用户测试分类统计表管理端应用服务实现类初始化
        /// </summary>
        /// <param name="userTestCategoryStatisticsRepository">用户测试分类统计表仓储</param>
        /// <param name="userTestCategoryStatisticsManager">用户测试分类统计表管理器</param>
        /// <param name="categoriesRepository">分类仓储</param>
        public UserTestCategoryStatisticsAdminAppService(IUserTestCategoryStatisticsRepository userTestCategoryStatisticsRepository, UserTestCategoryStatisticsManager userTestCategoryStatisticsManager, ICategoriesRepository categoriesRepository)
        {
            _userTestCategoryStatisticsRepository = userTestCategoryStatisticsRepository;
            _userTestCategoryStatisticsManager = userTestCategoryStatisticsManager;
            _categoriesRepository = categoriesRepository;
        }

        /// <summary>
        /// 新增用户测试分类统计表
        /// </summary>
        /// <param name="input">用户测试分类统计表创建输入DTO</param>
        /// <returns>用户测试分类统计表创建输出应答结果</returns>
        public async Task<UserTestCategoryStatisticsCreateResponseDto> InsertAsync(UserTestCategoryStatisticsCreateDto input)
        {
            // The manager builds the entity from the input fields but does not persist it; the
            // repository insert below does that.
            UserTestCategoryStatistics model = await _userTestCategoryStatisticsManager.CreateAsync(input.UserId, input.CategoryId, input.TotalRating, input.Level, input.Date).ConfigureAwait(false);
            // The entity returned by the insert is the one that gets mapped, so the response
            // carries what was actually stored.
            model = await _userTestCategoryStatisticsRepository.InsertAsync(model).ConfigureAwait(false);
            return ObjectMapper.Map<UserTestCategoryStatistics, UserTestCategoryStatisticsCreateResponseDto>(model);
        }

        /// <summary>
        /// 获取用户测试分类统计表分页列表
        /// </summary>
        /// <param name="input">用户测试分类统计表分页查询输入对象</param>
        /// <returns>用户测试分类统计表分页查询输出应答结果</returns>
        public async Task<PagedResultDto<UserTestCategoryStatisticsPageResponseDto>> GetPageAsync(UserTestCategoryStatisticsPageRequestDto input)
        {
            PagedResultDto<UserTestCategoryStatisticsPageResponseDto> result = new PagedResultDto<UserTestCategoryStatisticsPageResponseDto>();
            // 构建分页请求
            var pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto();
            // PageSize becomes the take count; the skip count comes from the input's own
            // GetSkipCount.
            pagedAndSortedResultRequestDto.MaxResultCount = input.PageSize;
            pagedAndSortedResultRequestDto.SkipCount = input.GetSkipCount();

            //构建查询条件
            var queryable = (await _userTestCategoryStatisticsRepository.GetQueryableAsync().ConfigureAwait(false))
            .Where(statists => statists.ChannelId == input.ChannelId)
            .Select(statists => new
              {
                  statists
              })
            .WhereIf(input.UserId.HasValue, x => x.statists.UserId == input.UserId)
            .WhereIf(input.StartDate > 0, x => x.statists.Date >= input.StartDate)
            .WhereIf(input.EndDate > 0, x => x.statists.Date <= input.EndDate)
            .OrderByDescending(x => x.statists.Date);

            // 查询数量
            var totalCount = queryable.Count();
            // Count runs on the full filtered query before PageBy, so totalCount covers all
            // matches, not just this page; for example, 25 matches with PageSize 10 give
            // totalCount 25 but at most 10 models.
            var models = queryable.PageBy(pagedAndSortedResultRequestDto).Select(x => new UserTestCategoryStatisticsPageResponseDto
            {
                Date = x.statists.Date,
                UserId = x.statists.UserId,
                CategoryId = x.statists.CategoryId,
                Level = x.statists.Level,
                TotalRating = x.statists.TotalRating
            }).ToList();
            // On an empty page the user and category lookups are skipped, so no extra queries run.
            if (models.Any())
            {
                var userIds = models.Select(x => x.UserId).ToList();
                // When the field holds no repository, one is resolved from the lazy service
                // provider at this point.
                var identityUserRepository = _identityUserRepository ?? LazyServiceProvider.LazyGetRequiredService<IIdentityUserRepository>();
                // Fetches all users for the page in one query; duplicate user ids in the list only
                // repeat the Contains value.
                var users = await identityUserRepository.GetListAsync(u => userIds.Contains(u.Id)).ConfigureAwait(false);

                var categoryIds = models.Select(x => x.CategoryId).ToList();
                // Categories are batched the same way as users, with one query for every category
                // id on the page.
                var categories = await _categoriesRepository.GetListAsync(c => categoryIds.Contains(c.Id)).ConfigureAwait(false);

                // A row whose user or category is not found keeps UserName or CategoryTitle unset
                // rather than failing.
                models.ForEach(x =>
                {
                    var user = users.FirstOrDefault(u => u.Id == x.UserId);
                    var category = categories.FirstOrDefault(c => c.Id == x.CategoryId);
                    if (user != null)
                    {
                        x.UserName = user.Name;
                    }
                    if (category != null)
                    {
                        x.CategoryTitle = category.Title;
                    }
                });
            }

            // The total from before paging is paired with this page's models.
            result = new PagedResultDto<UserTestCategoryStatisticsPageResponseDto>(totalCount, models);
            return result;
        }
    }
}
