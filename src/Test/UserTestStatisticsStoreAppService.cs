/*
 * Ranks users by their test records that have statistics rows, limited to the caller's store
 * unless the caller is an administrator. The current store user is fetched first, because its
 * IsAdministrator flag and store id decide the filter on the joined query. The same filtered
 * records feed both the per-user counts and the test id set behind the shared denominator, which
 * counts store-test rows. Counts are sorted and paged before ToList materializes the page, then
 * names come from one batched identity user lookup.
 */
using QuaviNia.TaldeTia.Store.Store.Store.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using Volo.Abp.Application.Dtos;
using System.Collections.Generic;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;
using System.Linq;
using System.Threading.Tasks;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class UserTestStatisticsStoreAppService : AIStudyAppService, IUserTestStatisticsStoreAppService
    {

        private readonly Interface.IUserTestStatisticsRepository _userTestStatisticsRepository;

			private readonly ITestsRepository _testsRepository;

			private readonly QuaviNia.TaldeTia.Site.User.IIdentityUserRepository _identityUserRepository;

			private readonly IUserTestsRepository _userTestsRepository;

			private readonly QuaviNia.TaldeTia.Store.Store.IStoreUsersStoreAppService _storeUsersStoreAppService;

			private readonly Interface.IStoreTestsRepository _storeTestsRepository;

        public UserTestStatisticsStoreAppService(Interface.IUserTestStatisticsRepository userTestStatisticsRepository
				, ITestsRepository testsRepository, QuaviNia.TaldeTia.Site.User.IIdentityUserRepository identityUserRepository, IUserTestsRepository userTestsRepository,
				QuaviNia.TaldeTia.Store.Store.IStoreUsersStoreAppService storeUsersStoreAppService, Interface.IStoreTestsRepository storeTestsRepository)
        {
            _userTestStatisticsRepository = userTestStatisticsRepository;
						_testsRepository = testsRepository;
						_identityUserRepository = identityUserRepository;
						_userTestsRepository = userTestsRepository;
						_storeUsersStoreAppService = storeUsersStoreAppService;
						_storeTestsRepository = storeTestsRepository;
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

        // This is awaited before the query is built; Data.StoreId is read only on the
        // non-administrator path below.
        StoreUsersCurrentDto storeUsersCurrent = await _storeUsersStoreAppService.CurrentAsync().ConfigureAwait(false);

        var statisticsQuery = await _userTestStatisticsRepository.GetQueryableAsync().ConfigureAwait(false);

        var testsQuery = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

        var userTestsQuery = await _userTestsRepository.GetQueryableAsync().ConfigureAwait(false);
        var storeTestsQuery = await _storeTestsRepository.GetQueryableAsync().ConfigureAwait(false);
        
        // Inner joins keep user tests of every type that match a test and have a statistics row.
        // Each statistics row adds one record, so a user test with two rows counts twice.
        var records = userTestsQuery.Join(testsQuery,
                userTest => userTest.TestId,
                test => test.Id,
                (userTest, test) => new {userTest, test })
                .Join(statisticsQuery,
                joined => joined.userTest.Id,
                statistic => statistic.UserTestId,
                (joined, statistic) => new { joined, statistic });
        // Administrators see every store. Everyone else keeps only records whose test carries
        // their StoreId, and this filter also narrows the test ids used for the denominator.
        if (!storeUsersCurrent.IsAdministrator)
        {
        records = records.Where(x=> x.joined.test.StoreId == storeUsersCurrent.Data.StoreId);
        }

		
				
        // 3. 处理分组条件
        
        var userCounts = records.GroupBy(u => u.joined.userTest.UserId)
        .Select(g => new
        {
            UserId = g.Key,               
            SimulateCount = g.Count() 
        });// 按用户ID分组

        // This stays a deferred query that Contains uses below. A test id repeated across many
        // records still lets each matching store-test row count only once.
        var testIds = records.Select(a=> a.joined.test.Id);
        // Counts store-test rows whose TestId is in that set, following the same store filter as
        // the ranking. This is the denominator for every row, e.g. 5 tests by a user against 20
        // gives 0.25.
        var totalCount = storeTestsQuery.Where(w=>testIds.Contains(w.TestId)).LongCount();
        // 4. 排序
        var sortedQuery = userCounts.OrderByDescending(g => g.SimulateCount);

        // 5. 分页
        var pagedList = sortedQuery
            .Skip(page.SkipCount)
            .Take(page.MaxResultCount)
            .ToList(); // 关键：执行查询前不会真正执行数据库操作完成数据库查询

        // 6. 映射到DTO

			var userIds = pagedList.Select(x => x.UserId).ToList();

			// Only the paged ids are sent, so the lookup is bounded by MaxResultCount, for example
			// 20 when the request passes 0.
			var users = await _identityUserRepository.GetListByIdListAsync(userIds).ConfigureAwait(false);
			
			var items = new List<UserTestStatisticsPageResponseDto>();
            foreach (var x in pagedList)
            {
				// Every row shares the same totalCount. With SimulateCount 4 and totalCount 0,
				// FinishPer is 0 instead of a division by zero.
				var dto = new UserTestStatisticsPageResponseDto
				{
					UserId = x.UserId,
					SimulateCount = x.SimulateCount,
					TotalAnswered = totalCount,
					FinishPer = totalCount == 0? 0 :(decimal) x.SimulateCount / totalCount,
				};
				// A user missing from the lookup leaves UserName unset, and the row is kept. The
				// total returned afterwards is a separate count of distinct users after the store
				// filter.
				var user = users.FirstOrDefault(u => u.Id == x.UserId);
				if (user != null)
				{
					dto.UserName = user.Name;
				}
				items.Add(dto);
            }

        // 7. 返回结果
        return new PagedResultDto<UserTestStatisticsPageResponseDto>(
            userCounts.Count(),
            items
        );
    }

	}


}
