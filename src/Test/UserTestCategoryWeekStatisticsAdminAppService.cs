/*
 * Admin service for weekly per-user, per-category test statistics, with one method that creates a
 * record and one that returns a filtered page of records. Creation has the domain manager build
 * the entity, stores it through the repository and maps the stored entity to a response DTO.
 * Paging filters by channel and optional user and date bounds, counts all matches, takes one page,
 * then fills user names and category titles using one batch lookup per repository.
 */
using QuaviNia.TaldeTia.AICharacter;
using QuaviNia.TaldeTia.AIStudy;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Site;
using QuaviNia.TaldeTia.Site.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class UserTestCategoryWeekStatisticsAdminAppService : AIStudyAppService, IUserTestCategoryWeekStatisticsAdminAppService
    {
        private readonly IUserTestCategoryWeekStatisticsRepository _userTestCategoryWeekStatisticsRepository;
        private readonly UserTestCategoryWeekStatisticsManager _userTestCategoryWeekStatisticsManager;
        private readonly IIdentityUserRepository _identityUserRepository;
        private readonly ICategoriesRepository _categoriesRepository;
        public UserTestCategoryWeekStatisticsAdminAppService(IUserTestCategoryWeekStatisticsRepository userTestCategoryWeekStatisticsRepository,
            UserTestCategoryWeekStatisticsManager userTestCategoryWeekStatisticsManager,
            IIdentityUserRepository identityUserRepository,
            ICategoriesRepository categoriesRepository)
        {
            _userTestCategoryWeekStatisticsRepository = userTestCategoryWeekStatisticsRepository;
            _userTestCategoryWeekStatisticsManager = userTestCategoryWeekStatisticsManager;
            _identityUserRepository = identityUserRepository;
            _categoriesRepository = categoriesRepository;
        }

        public async Task<UserTestCategoryWeekStatisticsCreateResponseDto> InsertAsync(UserTestCategoryWeekStatisticsCreateDto input)
        {
            // The manager only builds the entity from the input fields; nothing is saved until the
            // repository insert below.
            var model = await _userTestCategoryWeekStatisticsManager.CreateAsync(input.UserId,
                  input.CategoryId,
                  input.TotalRating,
                  input.Level,
                  input.StartDate,
                  input.EndDate,
                  input.Week).ConfigureAwait(false);

            // The insert result is reassigned so the response is mapped from the entity the
            // repository returned, not the unsaved one.
            model = await this._userTestCategoryWeekStatisticsRepository.InsertAsync(model).ConfigureAwait(false);

            return base.ObjectMapper.Map<UserTestCategoryWeekStatistics, UserTestCategoryWeekStatisticsCreateResponseDto>(model);
        }

        public async Task<PagedResultDto<UserTestCategoryWeekStatisticsPageResponseDto>> GetPageAsync(UserTestCategoryWeekStatisticsPageRequestDto input)
        {
            PagedResultDto<UserTestCategoryWeekStatisticsPageResponseDto> output = new();

            // Turns page size and the input's skip count into the request shape that PageBy
            // expects.
            PagedAndSortedResultRequestDto pagedAndSortedResultRequestDto = new()
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };

            // The channel filter always applies, while the user and date filters apply only when
            // given. Dates are compared as numbers, so a StartDate of 0 means no lower bound. Rows
            // are ordered newest StartDate first before paging.
            var queryable = (await this._userTestCategoryWeekStatisticsRepository.GetQueryableAsync().ConfigureAwait(false))
                                         .Where(statists => statists.ChannelId == input.ChannelId)
                                         .Select(statists => new { statists })
                                         .WhereIf(input.UserId.HasValue, x => x.statists.UserId == input.UserId)
                                         .WhereIf(input.StartDate > 0, x => x.statists.StartDate >= input.StartDate)
                                         .WhereIf(input.EndDate > 0, x => x.statists.EndDate <= input.EndDate)
                                         .OrderByDescending(x => x.statists.StartDate);



            // The count runs on the filtered query before paging, so it gives the total number of
            // matches, not the size of this page.
            long totalCount = queryable.Count();

            // PageBy applies the skip and take, and the projection leaves UserName and
            // CategoryTitle unset for the lookup step below.
            var list = queryable.PageBy(pagedAndSortedResultRequestDto)
                .Select(x => new UserTestCategoryWeekStatisticsPageResponseDto()
                {
                    StartDate = x.statists.StartDate,
                    UserId = x.statists.UserId,
                    CategoryId = x.statists.CategoryId,
                    Level = x.statists.Level,
                    TotalRating = x.statists.TotalRating,
                    EndDate = x.statists.EndDate,
                    Week = x.statists.Week,
                }).ToList();

            // An empty page skips both lookups.
            if (list.Any())
            {
                // Ids can repeat when several rows share a user or category, which does not change
                // the Contains filter.
                List<Guid> userIds = list.Select(x => x.UserId).ToList();
                List<Guid> categoryIds = list.Select(x => x.CategoryId).ToList();
                // One query fetches every user on the page instead of one query per row.
                var users = await _identityUserRepository.GetListAsync(u => userIds.Contains(u.Id)).ConfigureAwait(false);

                var categories = await _categoriesRepository.GetListAsync(c => categoryIds.Contains(c.Id)).ConfigureAwait(false);

                list.ForEach(x =>
                {
                    // Matching happens in memory, and a row with no matching user or category
                    // keeps the default UserName or CategoryTitle.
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

            // Pairs the full match count with the single page of enriched rows.
            output = new PagedResultDto<UserTestCategoryWeekStatisticsPageResponseDto>(totalCount, list);

            return output;
        }
    }
}
