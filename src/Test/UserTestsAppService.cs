/*
 * Builds the user-facing page of assigned tests, each enriched with the test's details, answer
 * items, questions and a proficiency statistic. User-test rows are filtered by channel and by the
 * optional user and tested flags. They are inner-joined to tests of the same channel and to
 * non-deleted test show rows, counted, paged and projected into DTOs. Items and questions are
 * loaded in full and matched to each DTO by test id in memory. The most specific active category
 * of each test is looked up in the user's latest category statistics, with Entry level as the
 * default.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;
using System.Threading.Tasks;
using System.Linq;
using Volo.Abp.Application.Services;
using System.Linq.Expressions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.TaldeTia.AIStudy;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp;
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.Site.Site;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// 用户测试关系表
    /// </summary>
    public class UserTestsAppService : AIStudyAppService, IUserTestsAppService
    {
        private readonly IUserTestsRepository _userTestsRepository;
        private readonly UserTestsManager _userTestsManager;
        private readonly ITestsRepository _testsRepository;
        private readonly ITestShowsRepository _testsShowRepository;
        private readonly ITestItemsRepository _testItemsRepository;
        private readonly IQuestionsRepository _questionsRepository;
        private readonly ITestCategoriesRepository _testCategoriesRepository;
        private readonly ICategoriesRepository _categoryRepository;
        /// <summary>
        /// Supplies the user's latest per-category statistics, which set each test's proficiency
        /// level.
        /// </summary>
        private readonly IUserTestCategoryStatisticsAppService _userTestCategoryStatisticsAppService;
        public UserTestsAppService(IUserTestsRepository userTestsRepository
            , UserTestsManager userTestsManager
            , ITestsRepository testsRepository
            , ITestShowsRepository testsShowRepository
            , ITestItemsRepository testItemsRepository
            , IQuestionsRepository questionsRepository
            , ITestCategoriesRepository testCategoriesRepository
            , ICategoriesRepository categoriesRepository
            , IUserTestCategoryStatisticsAppService userTestCategoryStatisticsAppService)
        {
            _userTestsRepository = userTestsRepository;
            _userTestsManager = userTestsManager;
            _testsRepository = testsRepository;
            _testsShowRepository = testsShowRepository;
            _questionsRepository = questionsRepository;
            _testItemsRepository = testItemsRepository;
            _testCategoriesRepository = testCategoriesRepository;
            _categoryRepository = categoriesRepository;
            _userTestCategoryStatisticsAppService = userTestCategoryStatisticsAppService;
        }

        /// <summary>
        /// 获取用户测试关系表分页列表
        /// </summary>
        public virtual async Task<PagedResultDto<UserTestsPageResponseDto>> GetPageAsync(UserTestsPageRequestDto input)
        {
            var response = new PagedResultDto<UserTestsPageResponseDto>();

            var requestDto = new PagedAndSortedResultRequestDto();
            requestDto.MaxResultCount = input.PageSize;
            requestDto.SkipCount = input.GetSkipCount();
            var queryUserTests = (await _userTestsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.ChannelId == input.ChannelId)
                .WhereIf(input.UserId.HasValue, x => x.UserId == input.UserId)
                .WhereIf(input.IsTested.HasValue, x => x.IsTested == input.IsTested)
                ;
            var queryTests = (await _testsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.ChannelId == input.ChannelId);
            var queryTestsShow = (await _testsShowRepository.GetQueryableAsync().ConfigureAwait(false)).Where(t => !t.IsDeleted);
            // Both joins are inner joins. A user test whose test is in another channel, or has no
            // non-deleted show row, is left out. A test with several show rows appears once per
            // row.
            var query = from userTests in queryUserTests
                        join test in queryTests on userTests.TestId equals test.Id
                        join tShow in queryTestsShow on test.Id equals tShow.TestId
                        select new
                        {
                            UserTests = userTests,
                            Tests = test,
                            TestsShow = tShow,
                        };
            // The count runs on the joined query before paging, so the total matches the rows that
            // paging walks through.
            var totalCount = query.Count();
            var list = query.PageBy(requestDto).ToList();
            // IsView is true only when the record's TestDate equals today's local date in the same
            // yyyyMMdd integer form. Type2 carries the test's own type, while Type keeps the
            // user-test type.
            var dtos = list.Select(x => new UserTestsPageResponseDto()
            {
                Id = x.UserTests.Id,
                CreationTime = x.UserTests.CreationTime,
                CreatorId = x.UserTests.CreatorId,
                LastModificationTime = x.UserTests.LastModificationTime,
                LastModifierId = x.UserTests.LastModifierId,
                IsDeleted = x.UserTests.IsDeleted,
                DeleterId = x.UserTests.DeleterId,
                DeletionTime = x.UserTests.DeletionTime,
                IsActived = x.UserTests.IsActived,
                CompanyId = x.UserTests.CompanyId,
                ChannelId = x.UserTests.ChannelId,
                UserId = x.UserTests.UserId,
                TestId = x.UserTests.TestId,
                TestDate = x.UserTests.TestDate,
                Type = x.UserTests.Type,
                IsTested = x.UserTests.IsTested,
                IsView = x.UserTests.TestDate == int.Parse(DateTime.Now.ToString("yyyyMMdd")) ? true : false,
                Title = x.Tests.Title,
                Describe = x.Tests.Describe,
                QuestionDesc = x.Tests.QuestionDesc,
                Banner = x.Tests.Banner,
                Type2 = x.Tests.Type,
                QuestionShowType = x.Tests.QuestionShowType,
                CompleteType = x.Tests.CompleteType,
                VersionType = x.Tests.VersionType

            }).ToList();
            // Holds the test ids of the current page only; they limit which category links are
            // read below.
            var testIds = dtos.Select(x => x.TestId).ToList();

            // Both calls read their whole tables with no filter, and matching to each DTO happens
            // in memory below.
            var items = await _testItemsRepository.GetListAsync().ConfigureAwait(false);
            var questions = await _questionsRepository.GetListAsync().ConfigureAwait(false);
            dtos.ForEach(x =>
            {
                // Items and questions are picked per DTO by TestId, so two DTOs for the same test
                // get the same lists.
                var ts = items.Where(s => s.TestId.Equals(x.TestId)).ToList();
                x.Items = ObjectMapper.Map<List<TestItems>,List<UserTestsPageResponseDtoItem>>(ts);

                var qs = questions.Where(s => s.TestId == x.TestId).ToList();
                x.Questions = ObjectMapper.Map<List<Questions>, List<UserTestsPageResponseDtoQuestion>>(qs);

            });
            //处理分类信息
            var testCategories = await _testCategoriesRepository.GetListAsync(x => testIds.Contains(x.TestId)).ConfigureAwait(false);
            // Without any category link for the page's tests, this whole block is skipped. The
            // DTOs then keep whatever Statistic they start with and get no title fallback.
            if (testCategories != null && testCategories.Any())
            {
                var categoryIds = testCategories.Select(x => x.CategoryId).ToList();

                // Only active categories in the request's channel count; links to any other
                // category are ignored.
                var categories = await _categoryRepository.GetListAsync(x => categoryIds.Contains(x.Id) && x.ChannelId == input.ChannelId && x.IsActived).ConfigureAwait(false);

                if (categories != null && categories.Any())
                {
                    // This call needs input.UserId. When UserId has no value, reading Value throws
                    // InvalidOperationException.
                    var latestCategoryStatistics = await _userTestCategoryStatisticsAppService.GetCategoryLatestByUserIdAsync(input.UserId.Value).ConfigureAwait(false);
                    if (dtos != null && dtos.Any())
                    {
                        foreach (var x in dtos)
                        {
                            var currentCategoryIds = testCategories.Where(tc => tc.TestId == x.TestId).Select(tc => tc.CategoryId).ToList();
                            if (currentCategoryIds != null && currentCategoryIds.Any())
                            {
                                var categoriesForTest = categories.Where(c => currentCategoryIds.Contains(c.Id)).ToList();
                                if (categoriesForTest != null && categoriesForTest.Any())
                                {
                                    // Collecting the parent ids of the test's own categories lets
                                    // the next step find the one that is no other's parent.
                                    var parentCategoryIds = categoriesForTest.Select(cc => cc.ParentId).ToList();
                                    if (parentCategoryIds != null && parentCategoryIds.Any())
                                    {
                                        // Picks the first of the test's categories that is not a
                                        // parent of another of them, which is the deepest one.
                                        // Example: a test linked to category A and to B, whose
                                        // ParentId is A, gives parent ids {A's parent, A}. A is
                                        // excluded and B is chosen.
                                        var levelCategory = categoriesForTest.FirstOrDefault(cc => !parentCategoryIds.Contains(cc.Id));
                                        if (levelCategory != null)
                                        {
                                            // A category with no statistic for this user yet is
                                            // reported at Entry level.
                                            var statistic = latestCategoryStatistics.FirstOrDefault(lc => lc.CategoryId == levelCategory.Id);
                                            x.Statistic = new UserTestsPageResponseDtoStatistic()
                                            {
                                                Title = levelCategory.Title,
                                                Level = statistic == null ? Enum.ProficiencyLevel.Entry : statistic.Level
                                            };
                                        }
                                    }
                                }
                            }
                            // A test that got no category title above falls back to its own title
                            // at Entry level. This fallback runs only when at least one matching
                            // active category exists for the page.
                            if (string.IsNullOrEmpty(x.Statistic.Title))
                            {
                                x.Statistic = new UserTestsPageResponseDtoStatistic()
                                {
                                    Title = x.Title,
                                    Level = Enum.ProficiencyLevel.Entry
                                };
                            }
                        }
                    }
                }
            }
            response = new PagedResultDto<UserTestsPageResponseDto>(totalCount, dtos);

            return response;
        }
    }
}
