/*
 * Binds each repository interface to an ABP EF Core repository over AIStudyDbContext, so every
 * entity, whichever module declares it, is read and written through that one context. Each class
 * passes the service provider to EfCoreRepository through a primary constructor and adds no code
 * of its own. The one exception is the user repository, which adds lookups by a list of ids. Every
 * entity used here must be in the context's model, as each is through its DbSet.
 */
using QuaviNia.TaldeTia.AICharacter.Character;
using QuaviNia.TaldeTia.AIStudy.Test;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.VipCard;
using QuaviNia.TaldeTia.FileSystem.File;
using QuaviNia.TaldeTia.Site.Common;
using QuaviNia.TaldeTia.Site.Site;
using QuaviNia.TaldeTia.Site.User;
using QuaviNia.TaldeTia.Store.Store;
using Volo.Abp.EntityFrameworkCore;

namespace QuaviNia.TaldeTia.AIStudy.EntityFrameworkCore;

public class TestsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, Tests, Guid>(serviceProvider), ITestsRepository;
public class QuestionsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, Questions, Guid>(serviceProvider), IQuestionsRepository;
public class TestItemsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, TestItems, Guid>(serviceProvider), ITestItemsRepository;
public class TestResultRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, TestResult, Guid>(serviceProvider), ITestResultRepository;
public class TestShowsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, TestShows, Guid>(serviceProvider), ITestShowsRepository;
public class TestCategoriesRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, TestCategories, Guid>(serviceProvider), ITestCategoriesRepository;
public class TestTagsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, TestTags, Guid>(serviceProvider), ITestTagsRepository;
public class UserTestsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, UserTests, Guid>(serviceProvider), IUserTestsRepository;
public class UserTestStatisticsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, UserTestStatistics, Guid>(serviceProvider), IUserTestStatisticsRepository;
public class UserTestCategoryStatisticsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, UserTestCategoryStatistics, Guid>(serviceProvider), IUserTestCategoryStatisticsRepository;
public class UserTestCategoryWeekStatisticsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, UserTestCategoryWeekStatistics, Guid>(serviceProvider), IUserTestCategoryWeekStatisticsRepository;
public class EvaluateTestsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, EvaluateTests, Guid>(serviceProvider), IEvaluateTestsRepository;
public class CategoryLevelsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, CategoryLevels, Guid>(serviceProvider), ICategoryLevelsRepository;
public class StoreTestsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, StoreTests, Guid>(serviceProvider), IStoreTestsRepository;
public class PasswordCardsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, PasswordCards, Guid>(serviceProvider), IPasswordCardsRepository;
/// <summary>
/// Categories, files, timbres, app configs, stores and store users belong to other modules. These
/// repositories let this module query them through the same context, as the statistics managers do
/// with categories.
/// </summary>
public class CategoriesRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, Categories, Guid>(serviceProvider), ICategoriesRepository;
public class FilesRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, Files, Guid>(serviceProvider), IFilesRepository;
public class TimbresRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, Timbres, Guid>(serviceProvider), ITimbresRepository;
public class ThirdPartyAppConfigsRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, ThirdPartyAppConfigs, Guid>(serviceProvider), IThirdPartyAppConfigsRepository;
public class StoresRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, Stores, Guid>(serviceProvider), IStoresRepository;
public class StoreUsersRepository(IServiceProvider serviceProvider) : EfCoreRepository<AIStudyDbContext, StoreUsers, Guid>(serviceProvider), IStoreUsersRepository;

/// <summary>
/// Adds two list lookups to the generic repository; both return the users whose ids are in the
/// given list.
/// </summary>
public class IdentityUserRepository(IServiceProvider serviceProvider)
    : EfCoreRepository<AIStudyDbContext, IdentityUser, Guid>(serviceProvider), IIdentityUserRepository
{
    public Task<List<IdentityUser>> GetListByIdsAsync(List<Guid> ids)
    {
        // EF Core turns ids.Contains into an IN condition, so one query returns all matches. Ids
        // with no user are left out, an empty list gives an empty result, and ids [a, b, a] with
        // both users stored return two users.
        return GetListAsync(x => ids.Contains(x.Id));
    }

    public Task<List<IdentityUser>> GetListByIdListAsync(List<Guid> ids)
    {
        // Gives the same result as GetListByIdsAsync; both names are kept because the interface
        // declares both.
        return GetListByIdsAsync(ids);
    }
}
