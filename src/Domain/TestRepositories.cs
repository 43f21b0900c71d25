/*
 * Declares one repository interface per test-module entity, each keyed by Guid and adding nothing
 * to the generic ABP repository. Queries therefore use its standard methods, such as
 * FirstOrDefaultAsync and GetQueryableAsync. The interfaces are split over two namespaces, so code
 * must import the right one.
 */
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public interface ITestsRepository : IRepository<Tests, Guid> { }

    public interface IQuestionsRepository : IRepository<Questions, Guid> { }

    public interface ITestResultRepository : IRepository<TestResult, Guid> { }

    public interface ITestShowsRepository : IRepository<TestShows, Guid> { }

    public interface ITestCategoriesRepository : IRepository<TestCategories, Guid> { }

    public interface ITestTagsRepository : IRepository<TestTags, Guid> { }

    public interface IUserTestsRepository : IRepository<UserTests, Guid> { }

    public interface IUserTestCategoryWeekStatisticsRepository : IRepository<UserTestCategoryWeekStatistics, Guid> { }
}

namespace QuaviNia.TaldeTia.AIStudy.Test.Interface
{
    /// <summary>
    /// These are the interfaces the test managers reach through the Test.Interface namespace.
    /// </summary>
    public interface ITestItemsRepository : IRepository<TestItems, Guid> { }

    public interface IUserTestStatisticsRepository : IRepository<UserTestStatistics, Guid> { }

    public interface IUserTestCategoryStatisticsRepository : IRepository<UserTestCategoryStatistics, Guid> { }

    public interface IEvaluateTestsRepository : IRepository<EvaluateTests, Guid> { }

    public interface ICategoryLevelsRepository : IRepository<CategoryLevels, Guid> { }

    public interface IStoreTestsRepository : IRepository<StoreTests, Guid> { }
}
