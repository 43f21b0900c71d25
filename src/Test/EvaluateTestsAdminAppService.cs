/*
 * Administers the evaluation tests linked to a channel. It adds and removes channel-test links,
 * lists a channel's linked tests page by page with their display type and categories, and copies a
 * channel's tests into a user's own test list. Adding and deleting go through the evaluate-tests
 * manager and repository, keyed by ChannelId and TestId. The page query joins tests, their display
 * rows and the channel links, then loads category rows for the tests on the page. Copying first
 * checks that the channel has tests and that the user has no Evaluate-type test yet, then creates
 * all the user test rows and inserts them in one call.
 */
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.Site.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using QuaviNia.TaldeTia.AIStudy.Enum;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class EvaluateTestsAdminAppService : AIStudyAppService, IEvaluateTestsAdminAppService
    {
        /// <summary>
        /// The evaluate-test repository and manager hold the channel-to-test links used by adding,
        /// deleting, listing and the channel copy.
        /// </summary>
        private readonly IEvaluateTestsRepository _evaluateTestsRepository;
        private readonly EvaluateTestsManager _evaluateTestsManager;

        /// <summary>
        /// Used only by the copy methods, to build and store user test rows.
        /// </summary>
        private readonly UserTestsManager _userTestsManager;
        private readonly IUserTestsRepository _userTestsRepository;
        /// <summary>
        /// Tests, their display rows and their category links feed only GetPageAsync.
        /// </summary>
        private readonly ITestsRepository _testsRepository;

        private readonly ITestShowsRepository _testsShowsRepository;
        private readonly ITestCategoriesRepository _testsCategoriesRepository;

        public EvaluateTestsAdminAppService(IEvaluateTestsRepository evaluateTestsRepository,
            EvaluateTestsManager evaluateTestsManager,
            UserTestsManager userTestsManager,
            IUserTestsRepository userTestsRepository,
            ITestsRepository testsRepository,

            ITestShowsRepository testsShowsRepository,
            ITestCategoriesRepository testsCategoriesRepository
            
            )
        {
            _evaluateTestsRepository = evaluateTestsRepository;
            _evaluateTestsManager = evaluateTestsManager;

            _userTestsManager = userTestsManager;
            _userTestsRepository = userTestsRepository;

            _testsRepository = testsRepository;
            _testsShowsRepository = testsShowsRepository;
            _testsCategoriesRepository = testsCategoriesRepository;
        }



        /// <summary>
        /// 插入测试数据
        /// </summary> 
        public async Task InsertAsync(EvaluateTestsCreateDto input)
        {

            // The manager builds the link from the channel and test ids; a null result means
            // nothing is inserted and the method returns without error.
            var model = await _evaluateTestsManager.CreateAsync(input.ChannelId, input.TestId).ConfigureAwait(false);

            if (model != null)
            {
                model = await _evaluateTestsRepository.InsertAsync(model).ConfigureAwait(false);
            }
        }


        /// <summary>
        /// 删除测试题库
        /// </summary>
        public async Task DeleteAsync(EvaluateTestsDeleteDto input)
        {
            // Finds the link by both TestId and ChannelId, so the same test stays linked to other
            // channels; a missing link raises DataNotExistsErrorException named after TestId.
            var model = await _evaluateTestsRepository.FirstOrDefaultAsync(x => x.TestId == input.TestId
            && x.ChannelId == input.ChannelId).ConfigureAwait(false);
            if (model == null)
            {
                throw new DataNotExistsErrorException(nameof(input.TestId));
            }

            await _evaluateTestsRepository.DeleteAsync(model).ConfigureAwait(false);

        }

        /// <summary>
        /// 获取分页的资源列表
        /// </summary>
        /// <param name="input">分页参数</param>
        /// <returns>资源分页列表</returns> 
        public virtual async Task<PagedResultDto<EvaluateTestsPageResponseDto>> GetPageAsync(EvaluateTestsPageRequestDto input)
        {
            // Reads input as a PagedAndSortedResultRequestDto, through Unsafe.As, to get the
            // Sorting, SkipCount and MaxResultCount used for paging below.
            var pagedAndSortedResultRequestDto = Unsafe.As<PagedAndSortedResultRequestDto>(input);
            // 构建查询
            var queryable = await _evaluateTestsRepository.GetQueryableAsync().ConfigureAwait(false);
            var queryableTests = await _testsRepository.GetQueryableAsync().ConfigureAwait(false);
            var queryableTestShows = await _testsShowsRepository.GetQueryableAsync().ConfigureAwait(false);

            // This is a left join, so tests without a display row are still listed. For those
            // tests, TestId and ShowType come from a missing row and are null.
            var queryJoinTestsAndTestsShow = from a in queryableTests
                                             join b in queryableTestShows on a.Id equals b.TestId into tb
                                             from b1 in tb.DefaultIfEmpty()
                                             select new
                                             {
                                                 Id = a.Id,
                                                 Title = a.Title,
                                                 Description = a.Description,
                                                 Cover = a.Cover,
                                                 Status = a.Status,
                                                 Sort = a.Sort,
                                                 Type = a.Type,
                                                 TimeLimit = a.TimeLimit,
                                                 IsCompulsory = a.IsCompulsory,
                                                 TestId = (Guid?)b1.TestId,
                                                 ShowType = (int?)b1.ShowType,
                                                 TenantId = a.TenantId,
                                             };

            // The inner join on the channel's links keeps only tests linked to input.ChannelId; a
            // test with several display rows comes out once per row.
            var query = from btests in queryJoinTestsAndTestsShow
                        join data in queryable on btests.Id equals data.TestId
                        where data.ChannelId == input.ChannelId
                        select new
                        {
                            Id = btests.Id,
                            Title = btests.Title,
                            Description = btests.Description,
                            Cover = btests.Cover,
                            Status = btests.Status,
                            Sort = btests.Sort,
                            Type = btests.Type,
                            TimeLimit = btests.TimeLimit,
                            IsCompulsory = btests.IsCompulsory,
                            TestId = btests.TestId,
                            ShowType = btests.ShowType,
                            TenantId = btests.TenantId,
                        };


            // The total is counted over the whole joined query before paging, so it is the full
            // number of rows for the channel, not the page size.
            long count = query.LongCount();
            List<EvaluateTestsPageResponseDto> items = new List<EvaluateTestsPageResponseDto>();
            // When rows exist, they are ordered by the caller's Sorting, with ties broken by Sort
            // descending; SkipCount rows are skipped and at most MaxResultCount are taken, so with
            // 25 rows, SkipCount 20 and MaxResultCount 10 the page holds 5.
            if (count > 0)
            {
                // 执行分页查询
                var list = await query.OrderBy(pagedAndSortedResultRequestDto.Sorting).ThenByDescending(x => x.Sort).Skip(pagedAndSortedResultRequestDto.SkipCount).Take(pagedAndSortedResultRequestDto.MaxResultCount).ToListAsync().ConfigureAwait(false);

                items = new List<EvaluateTestsPageResponseDto>()
                {

                };

                // 处理分类信息

                var categoryIds = list.Select(x => x.Id).ToList();
                // categoryIds first holds the page's test ids, so this is false only when the page
                // is empty, such as when SkipCount is past the total; then items stays empty while
                // count is still returned.
                if (categoryIds.Count > 0)
                {
                    var queryableCategories = await _testsCategoriesRepository.GetQueryableAsync().ConfigureAwait(false);
                    var testIds = list.Select(x => x.Id).ToList();

                    // Loads every category link of the page's tests in one query, keeping only
                    // CategoryId and TestId.
                    var queryCategories = from data in queryableCategories
                                          where testIds.Contains(data.TestId)

                                          select new
                                          {
                                              data.CategoryId,
                                              data.TestId
                                          };

                    var categories = queryCategories.ToList();

                    // categoryIds is reused for the category ids found, and the next query narrows
                    // category rows to those ids in Sort order; it only runs when enumerated per
                    // item below.
                    categoryIds = categories.Select(data => data.CategoryId).ToList();

                    queryableCategories = from data in queryableCategories
                                          where categoryIds.Contains(data.CategoryId)
                                          orderby data.Sort
                                          select data;


                    foreach (var data in list)
                    {
                        // Each anonymous row is mapped through ObjectMapper as dynamic;
                        // CategoryIds comes from the links already in memory, while Categories
                        // runs one more query per test for its category rows, in Sort order.
                        EvaluateTestsPageResponseDto item = ObjectMapper.Map<dynamic, EvaluateTestsPageResponseDto>(data);
                        var ids = categories.Where(x => x.TestId == data.Id).Select(x => x.CategoryId).ToList();
                        item.CategoryIds = ids;

                        var categoryItems = queryableCategories.Where(x => x.TestId == data.Id).ToList();
                        var dataTestCategorys = ObjectMapper.Map<List<TestCategories>, List<AnswerTestCategoryDto>>(categoryItems);

                        item.Categories = dataTestCategorys;
                        items.Add(item);
                    }
                }
            }
            else
            {
                items = new List<EvaluateTestsPageResponseDto>();
            }


            // The total across all pages and the current page's items are returned together.
            var result = new PagedResultDto<EvaluateTestsPageResponseDto>(count, items);

            return result;
        }



        public async Task CopyToUserTests(CopyToUserTestsRequestDto input)
        {
            // Loads every evaluate-test link of the channel; with none there is nothing to copy.
            var evaluateTests = await _evaluateTestsRepository.GetListAsync(x => x.ChannelId == input.ChannelId).ConfigureAwait(false);
            if (evaluateTests == null || !evaluateTests.Any())
            {
                return;
            }

            // This overload copies nothing for a user who already has any Evaluate-type user test,
            // so repeated calls do not copy the channel's tests again.
            var existing = await _userTestsRepository.FirstOrDefaultAsync(x => x.UserId == input.UserId
            && x.Type == UserTestType.Evaluate).ConfigureAwait(false);

            if (existing != null)
            {
                return;
            }
            var testIds = evaluateTests.Select(x => x.TestId).ToList();
            await CopyToUserTests(input.UserId, testIds).ConfigureAwait(false);
        }


        /// <summary>
        /// Creates one Evaluate-type user test per id, in list order, all stamped with the same
        /// date, and inserts them in a single InsertManyAsync call; duplicate ids give duplicate
        /// rows.
        /// </summary>
        public async Task CopyToUserTests(Guid userId, List<Guid> testIds)
        {
            // Today's local date is written as year, month and day digits and parsed to an int, so
            // later dates compare as larger numbers.
            int date = int.Parse(DateTime.Now.ToString("yyyyMMdd"));

            var userTests = new List<UserTests>();
            foreach (var x in testIds)
            {
                // Each user test is built by awaiting the manager in turn, not in parallel.
                var userTest = await _userTestsManager
                .CreateAsync(userId, x, date, UserTestType.Evaluate).ConfigureAwait(false);
                userTests.Add(userTest);
            }
            await _userTestsRepository.InsertManyAsync(userTests).ConfigureAwait(false);
        }
    }
}
