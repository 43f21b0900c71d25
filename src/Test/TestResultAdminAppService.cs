/*
 * Lists test results for an admin page, limited to the caller's organization. GetPageAsync first
 * collects the distinct owners of tests in input.CurrentUser.OrganizationId. It then joins results
 * to tests on TestId and applies an optional test-name keyword and a creation-date range. The
 * filtered join is counted once without paging, then built again with newest-first ordering and
 * skip/take, and projected to DTOs. A final lookup of identity users for the page's user IDs
 * copies their names onto the rows.
 */
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.User;

namespace QuaviNia.TaldeTia.AIStudy.Test;

public class TestResultAdminAppService : AIStudyAppService, ITestResultAdminAppService
{
    private readonly ITestResultRepository _testResultRepository;
    private readonly IUserTestsRepository _userTestsRepository;
    private readonly TestResultManager _testResultManager;
    private readonly ITestsRepository _testsRepository;
    private readonly IIdentityUserRepository _identityUserRepository;
    public TestResultAdminAppService(ITestResultRepository testResultRepository,
        IUserTestsRepository userTestsRepository,
        TestResultManager testResultManager,
        ITestsRepository testsRepository,
        IIdentityUserRepository identityUserRepository)
    {
        _testResultRepository = testResultRepository;
        _userTestsRepository = userTestsRepository;
        _testResultManager = testResultManager;
        _testsRepository = testsRepository;
        _identityUserRepository = identityUserRepository;
    }


    public virtual async Task<PagedResultDto<TestResultPageResponseDto>> GetPageAsync(TestResultPageRequestDto input)
    {
        var result = new PagedResultDto<TestResultPageResponseDto>();

        var testQuery = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

        // ToList runs this query now, and the in-memory ID list is matched with Contains in both
        // result queries. Results are kept only for users who own at least one test in the
        // organization.
        var userIds = testQuery.Where(x => x.OrganizationId == input.CurrentUser.OrganizationId).Select(x => x.UserId)
            .Distinct().ToList();

        // Sorting is copied here, but the item query below always orders by CreationTime
        // descending and never reads it.
        var pageRequestDto = new PagedAndSortedResultRequestDto()
        {
            SkipCount = input.SkipCount,
            MaxResultCount = input.MaxResultCount,
            Sorting = input.Sorting
        };

        var queryable = await _testResultRepository.GetQueryableAsync().ConfigureAwait(false);

        var testsQueryable = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

        // The inner join drops results whose TestId has no matching test. A keyword that is null,
        // empty or only spaces adds no filter. The date filters compare only the date part, so an
        // EndTime at midnight still keeps results created later that day.
        var filteredQuery =
            queryable.Join(testsQueryable, x => x.TestId, x => x.Id, (a, b) => new { a, b }).Where(x => userIds.Contains(x.a.UserId))
                .WhereIf(input.Keyword != null && input.Keyword.Trim() != "", x => x.b.Name.Contains(input.Keyword!))
                .WhereIf(input.StartTime != null, x => x.a.CreationTime.Date >= input.StartTime)
                .WhereIf(input.EndTime != null, x => x.a.CreationTime.Date <= input.EndTime)
                ;
        // Counted before paging, so TotalCount reflects all matches rather than the current page.
        var count = filteredQuery.LongCount();

        queryable = await _testResultRepository.GetQueryableAsync().ConfigureAwait(false);

        testsQueryable = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);

        // The same filters as the count are applied, then the rows are paged: with SkipCount 20
        // and MaxResultCount 10, the 21st to 30th newest results are returned.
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

        // Rows whose user is not returned by the identity repository keep UserName unset.
        items.ForEach(x =>
        {
            var item = users.FirstOrDefault(u => u.Id == x.UserId);
            if (item != null)
            {
                x.UserName = item.Name;
            }
        });
        result.TotalCount = count;
        result.Items = items;
        return result;
    }
}
