/*
 * Declares the application service contracts for the AIStudy test and VIP card areas as ABP
 * IApplicationService interfaces. Most are marker interfaces with no members. Only two declare
 * methods: the category statistics reader and the store's test category writer. Both exchange the
 * App and Store DTOs imported above. The Admin, App and Store variants of one subject are separate
 * interfaces, so each can be registered and injected on its own.
 */
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// Each of these declares no members, so adding one here becomes part of every implementation
    /// of that interface.
    /// </summary>
    public interface ICategoryLevelsAppService : IApplicationService { }
    public interface ICategoryLevelsAdminAppService : IApplicationService { }
    public interface IEvaluateTestsAppService : IApplicationService { }
    public interface IEvaluateTestsAdminAppService : IApplicationService { }
    public interface IQuestionsAppService : IApplicationService { }
    public interface IQuestionsAdminAppService : IApplicationService { }
    public interface IStoreTestsAppService : IApplicationService { }
    public interface ITestCategoriesAppService : IApplicationService { }
    public interface ITestCategoriesAdminAppService : IApplicationService { }
    public interface ITestItemsAppService : IApplicationService { }
    public interface ITestItemsAdminAppService : IApplicationService { }
    public interface ITestResultAppService : IApplicationService { }
    public interface ITestResultAdminAppService : IApplicationService { }
    public interface ITestResultStoreAppService : IApplicationService { }
    public interface ITestsAppService : IApplicationService { }
    public interface ITestsStoreAppService : IApplicationService { }
    public interface ITestShowsAppService : IApplicationService { }
    public interface ITestShowsAdminAppService : IApplicationService { }
    public interface ITestTagsAppService : IApplicationService { }
    public interface IUserTestCategoryStatisticsAdminAppService : IApplicationService { }
    public interface IUserTestCategoryWeekStatisticsAppService : IApplicationService { }
    public interface IUserTestCategoryWeekStatisticsAdminAppService : IApplicationService { }
    public interface IUserTestsAppService : IApplicationService { }
    public interface IUserTestsAdminAppService : IApplicationService { }
    public interface IUserTestsStoreAppService : IApplicationService { }
    public interface IUserTestStatisticsAppService : IApplicationService { }
    public interface IUserTestStatisticsAdminAppService : IApplicationService { }
    public interface IUserTestStatisticsStoreAppService : IApplicationService { }

    /// <summary>
    /// The only method here takes a user id and returns a list, one UserTestCategoryStatisticsDto
    /// per category, with no paging.
    /// </summary>
    public interface IUserTestCategoryStatisticsAppService : IApplicationService
    {
        /// <summary>
        /// The user's statistics record of the latest date in each category.
        /// </summary>
        Task<List<UserTestCategoryStatisticsDto>> GetCategoryLatestByUserIdAsync(Guid userId);
    }

    public interface ITestCategoriesStoreAppService : IApplicationService
    {
        /// <summary>
        /// Insert and update both take the same store DTO: a test id and the full list of its
        /// category ids. CategoryIds comes from the admin base with an empty-list initializer, so
        /// it is empty rather than null when omitted.
        /// </summary>
        Task InsertAsync(TestCategoriesCreateDto input);

        Task UpdateAsync(TestCategoriesCreateDto input);
    }
}

namespace QuaviNia.TaldeTia.AIStudy.VipCard
{
    /// <summary>
    /// These are the card contracts in the VipCard namespace. Like most of the test services, they
    /// declare no members.
    /// </summary>
    public interface IPasswordCardsAppService : IApplicationService { }
    public interface IPasswordCardsAdminAppService : IApplicationService { }
}
