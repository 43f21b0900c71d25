/*
 * Serves the admin statistics pages. One method saves a new statistics record and the other ranks
 * users by how many non-practice user tests with a statistics row they have. Saving goes through
 * the manager, then the repository insert, then mapping to the response DTO. The page method
 * builds deferred queries over user tests, tests and statistics, then counts, sorts and pages them
 * per user. It fills names from one batched identity user lookup and gives every row one shared
 * denominator taken across all users.
 */
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using System;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using System.Collections.Generic;
using Volo.Abp;
using System.Linq;
using Volo.Abp.ObjectMapping;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class UserTestStatisticsAdminAppService : AIStudyAppService, IUserTestStatisticsAdminAppService
    {

        private readonly Interface.IUserTestStatisticsRepository _userTestStatisticsRepository;

				private readonly Manager.UserTestStatisticsManager _userTestStatisticsManager;

			private readonly ITestsRepository _testsRepository;

			private readonly QuaviNia.TaldeTia.Site.User.IIdentityUserRepository _identityUserRepository;

			private readonly IUserTestsRepository _userTestsRepository;

        public UserTestStatisticsAdminAppService(Interface.IUserTestStatisticsRepository userTestStatisticsRepository, Manager.UserTestStatisticsManager userTestStatisticsManager
				, ITestsRepository testsRepository, QuaviNia.TaldeTia.Site.User.IIdentityUserRepository identityUserRepository, IUserTestsRepository userTestsRepository)
        {
            _userTestStatisticsRepository = userTestStatisticsRepository;
						_userTestStatisticsManager = userTestStatisticsManager;

						_testsRepository = testsRepository;
						_identityUserRepository = identityUserRepository;
						_userTestsRepository = userTestsRepository;
        }


				/// <summary>
	/// 新增用户测试统计信息
	/// </summary>
	/// <param name="input"></param>
	/// <returns></returns>
	public async Task<UserTestStatisticsCreateResponseDto> InsertAsync(UserTestStatisticsCreateDto input)
    {
			// The manager builds the entity from the five input fields. Nothing is stored until
			// the repository insert below, and the mapping uses the instance that the insert
			// returns.
			var model = await _userTestStatisticsManager.CreateAsync(
                                  					input.UserTestId,
                                  					input.IsRight,
                                  					input.CorrectPercent,
                                  					input.TotalRating,
                                  					input.Date).ConfigureAwait(false);

			model = await _userTestStatisticsRepository.InsertAsync(model).ConfigureAwait(false);
            return ObjectMapper.Map<UserTestStatistics, UserTestStatisticsCreateResponseDto>(model);
    }


		/// <summary>
/// 测试统计分页
/// </summary>
/// <param name="input"></param>
/// <returns></returns>
public async Task<PagedResultDto<UserTestStatisticsPageResponseDto>> GetPageAsync(UserTestStatisticsPageRequestDto input)
    {
        // 1. 构建基础查询
        var page = new PagedAndSortedResultRequestDto
				{
					SkipCount = (input.CurrentPage -1) * (input.MaxResultCount == 0 ? 20 : input.MaxResultCount),
					MaxResultCount = input.MaxResultCount == 0 ? 20 : input.MaxResultCount,
				};


        // The page object above treats MaxResultCount 0 as 20, so CurrentPage 3 with size 0 skips
        // 40 rows and takes 20. These queryables are not run here; the joins below combine them
        // into one query.
        var statisticsQuery = await _userTestStatisticsRepository.GetQueryableAsync().ConfigureAwait(false);
        var testsQuery = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);
        var userTestsQuery = await _userTestsRepository.GetQueryableAsync().ConfigureAwait(false);


        // Inner joins keep only non-practice user tests that match a test and have a statistics
        // row. A user test with two statistics rows gives two records, so it counts twice for its
        // user.
        var records = userTestsQuery.Where(userTest => userTest.TestType != "practice").Join(testsQuery, userTest => userTest.TestId, test => test.Id, (userTest, test) => new { userTest, test }).Join(statisticsQuery, joined => joined.userTest.Id, statistic => statistic.UserTestId, (joined, statistic) => new { joined, statistic });
        
        
        // 3. 处理分组条件
        var userCounts = records.GroupBy(u => u.joined.userTest.UserId).Select(g => new
        {
            UserId = g.Key,
            SimulateCount = g.Count()
        });// 按用户ID分组
        // The denominator counts non-practice user tests, the same ones the numerator above counts
        // records on. For example, 3 counted records against a total of 12 gives a ratio of 0.25.
        var totalCount = testsQuery.Join(userTestsQuery, test => test.Id, userTest => userTest.TestId, (test, userTest) => new { test, userTest }).Where(x => x.userTest.TestType != "practice").LongCount();



        // 4. 排序
        var sortedQuery = userCounts.OrderByDescending(g => g.SimulateCount);

        // 5. 分页
        var pagedList = sortedQuery.Skip(page.SkipCount).Take(page.MaxResultCount).ToList();


        // Only the current page has been materialized, so at most MaxResultCount ids go into a
        // single lookup rather than one call per row.
        var userIds = pagedList.Select(x => x.UserId).ToList();
        var users = await _identityUserRepository.GetListByIdListAsync(userIds);

        var items = new List<UserTestStatisticsPageResponseDto>();
        foreach (var x in pagedList)
        {
		    // TotalAnswered is the same global count on every row, not the user's own total.
		    // FinishPer falls back to 0 when that count is 0, so the division never runs on zero.
		    var dto = new UserTestStatisticsPageResponseDto
			{
				UserId = x.UserId,
				SimulateCount = x.SimulateCount,
				TotalAnswered = totalCount,
				FinishPer = totalCount == 0? 0 :(decimal) x.SimulateCount / totalCount
			};
			// A user missing from the lookup leaves UserName unset, and the row is still kept, so
			// the page size does not shrink.
			var user = users.FirstOrDefault(u => u.Id == x.UserId);
        if (user != null)
        {
            dto.UserName = user.Name;
        }
			// After the loop, the total passed to the result comes from userCounts.Count(). That
			// is a separate query counting distinct users, not records.
			items.Add(dto);
        }

        // 6. 返回结果
        return new PagedResultDto<UserTestStatisticsPageResponseDto>(
            userCounts.Count(),
            items
        );
    }

	}


}
