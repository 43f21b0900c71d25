/*
 * Lists test results for a store user's page. GetPageAsync loads the current store user and picks
 * the user IDs to report on. With an OrganizationId, these are the users who have results on tests
 * linked to the user's store; without one, they are every user who owns a test. Results are joined
 * to tests on TestId, filtered by an optional test-name keyword and creation-date range, counted,
 * then fetched newest first with skip/take and given user names from the identity repository. The
 * organization branch also limits the paged rows and the total to the store's tests.
 */
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using QuaviNia.TaldeTia.Site.User;
using QuaviNia.TaldeTia.Store.Store;

namespace QuaviNia.TaldeTia.AIStudy.Test;

public class TestResultStoreAppService : AIStudyAppService, ITestResultStoreAppService
{
    private readonly ITestResultRepository _testResultRepository;
    private readonly ITestsRepository _testsRepository;
    private readonly IIdentityUserRepository _identityUserRepository;
    private readonly IStoreUsersStoreAppService _storeUsersStoreAppService;
    private readonly IStoreTestsRepository _storeTestsRepository;
    public TestResultStoreAppService(ITestResultRepository testResultRepository,
        ITestsRepository testsRepository,
        IIdentityUserRepository identityUserRepository,
        IStoreUsersStoreAppService storeUsersStoreAppService,
        IStoreTestsRepository storeTestsRepository)
    {
        _testResultRepository = testResultRepository;
        _testsRepository = testsRepository;
        _identityUserRepository = identityUserRepository;
        _storeUsersStoreAppService = storeUsersStoreAppService;
        _storeTestsRepository = storeTestsRepository;
    }

    public virtual async Task<PagedResultDto<TestResultPageResponseDto>> GetPageAsync(TestResultPageRequestDto input)
    {
        var result = new PagedResultDto<TestResultPageResponseDto>();

        var currentUser = await _storeUsersStoreAppService.GetCurrentStoreUsersAsync().ConfigureAwait(false);

        var testQuery = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

        List<Guid> userIds;

        // An OrganizationId on the store user switches to store scoping; currentUser.Store is
        // dereferenced there, so it is expected to be set in that case.
        if (currentUser.OrganizationId != null)
        {
            var storeTestsQueryable = await _storeTestsRepository.GetQueryableAsync().ConfigureAwait(false);
            var testIds = storeTestsQueryable.Where(x => x.StoreId == currentUser.Store.Id).Select(x => x.TestId).ToList();
            var resultQuery = await _testResultRepository.GetQueryableAsync().ConfigureAwait(false);
            // Users are chosen by having at least one result on a store test, not by owning a test
            // as in the other branch.
            userIds = resultQuery.Where(x => testIds.Contains(x.TestId)).Select(x => x.UserId).Distinct().ToList();
        }
        else
        {
            // Without an organization, every distinct test owner is included, with no store or
            // organization limit.
            userIds = testQuery.Select(x => x.UserId).Distinct().ToList();
        }

        // Sorting is copied but not used; both item queries order by CreationTime descending.
        var pageRequestDto = new PagedAndSortedResultRequestDto()
        {
            SkipCount = input.SkipCount,
            MaxResultCount = input.MaxResultCount,
            Sorting = input.Sorting
        };

        var queryable = await _testResultRepository.GetQueryableAsync().ConfigureAwait(false);

        var testsQueryable = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

        // The inner join drops results without a matching test. A null or blank keyword adds no
        // filter, and the date bounds compare only the date part of CreationTime.
        var filteredQuery =
            queryable.Join(testsQueryable, x => x.TestId, x => x.Id, (a, b) => new { a, b }).Where(x => userIds.Contains(x.a.UserId))
                .WhereIf(input.Keyword != null && input.Keyword.Trim() != "", x => x.b.Name.Contains(input.Keyword!))
                .WhereIf(input.StartTime != null, x => x.a.CreationTime.Date >= input.StartTime)
                .WhereIf(input.EndTime != null, x => x.a.CreationTime.Date <= input.EndTime)
                ;
        // This count is limited by user only, so it is the returned total only in the branch
        // without an organization.
        var count = filteredQuery.LongCount();

        if (currentUser.OrganizationId != null)
        {
            var storeTestsQueryable = await _storeTestsRepository.GetQueryableAsync().ConfigureAwait(false);
            // Store test IDs are read again for the paging query; they come from the same store as
            // the ones used to pick users.
            var testIds = storeTestsQueryable.Where(x => x.StoreId == currentUser.Store.Id).Select(x => x.TestId).ToList();
            queryable = await _testResultRepository.GetQueryableAsync().ConfigureAwait(false);
            testsQueryable = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);
            // Results are limited to store tests before the join, so a user's results on other
            // tests are left out even though that user is in userIds.
            var items = queryable.Where(x => testIds.Contains(x.TestId)).Join(testsQueryable, x => x.TestId, x => x.Id, (a, b) => new { a, b })
                .Where(x => userIds.Contains(x.a.UserId))
                .WhereIf(input.Keyword != null && input.Keyword.Trim() != "", x => x.b.Name.Contains(input.Keyword!))
                .WhereIf(input.StartTime != null, x => x.a.CreationTime.Date >= input.StartTime)
                .WhereIf(input.EndTime != null, x => x.a.CreationTime.Date <= input.EndTime)
                .OrderByDescending(x => x.a.CreationTime)
                .Skip(pageRequestDto.SkipCount)
                .Take(pageRequestDto.MaxResultCount)
                .Select(x => new TestResultPageResponseDto
                {
                    Id = x.a.Id,
                    UserId = x.a.UserId,
                    CreateTime = x.a.CreationTime,
                    TestName = x.b == null ? null : x.b.Name
                })
                .ToList();

            var pageUserIds = items.Select(x => x.UserId).ToList();

            // Rows with no matching identity user keep UserName unset.
            var users = await _identityUserRepository.GetListByIdsAsync(pageUserIds).ConfigureAwait(false);

            items.ForEach(x =>
            {
                var item = users.FirstOrDefault(u => u.Id == x.UserId);
                if (item != null)
                {
                    x.UserName = item.Name;
                }
            });
            // The unpaged filter is narrowed by the same store test IDs so the total agrees with
            // the rows. For example, a user with results on store test A and on another test B has
            // only the A results counted.
            result.TotalCount = filteredQuery.Where(x => testIds.Contains(x.a.TestId)).LongCount();
            result.Items = items;

        }
        else
        {
            queryable = await _testResultRepository.GetQueryableAsync().ConfigureAwait(false);

            testsQueryable = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

            // The same filters as the count are applied and the rows are paged after newest-first
            // ordering; SkipCount 0 and MaxResultCount 10 return the ten latest results.
            var items = queryable.Join(testsQueryable, x => x.TestId, x => x.Id, (a, b) => new { a, b })
                .Where(x => userIds.Contains(x.a.UserId))
                .WhereIf(input.Keyword != null && input.Keyword.Trim() != "", x => x.b.Name.Contains(input.Keyword!))
                .WhereIf(input.StartTime != null, x => x.a.CreationTime.Date >= input.StartTime)
                .WhereIf(input.EndTime != null, x => x.a.CreationTime.Date <= input.EndTime)
                .OrderByDescending(x => x.a.CreationTime)
                .Skip(pageRequestDto.SkipCount)
                .Take(pageRequestDto.MaxResultCount)
                .Select(x => new TestResultPageResponseDto
                {
                    Id = x.a.Id,
                    UserId = x.a.UserId,
                    CreateTime = x.a.CreationTime,
                    TestName = x.b == null ? null : x.b.Name
                })
                .ToList();

            var pageUserIds = items.Select(x => x.UserId).ToList();

            var users = await _identityUserRepository.GetListByIdsAsync(pageUserIds).ConfigureAwait(false);

            items.ForEach(x =>
            {
                var item = users.FirstOrDefault(u => u.Id == x.UserId);
                if (item != null)
                {
                    x.UserName = item.Name;
                }
            });
            // In this branch the earlier count already matches the item query's filters.
            result.TotalCount = count;
            result.Items = items;
        }

        return result;
    }
}
