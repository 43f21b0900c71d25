/*
 * Builds and changes the test module's entities in memory but never saves them. Every method
 * returns an already completed Task, and the caller inserts or updates the result through a
 * repository. Where a manager has both a create and an update method, the create method sets only
 * the fields fixed at creation, such as parent ids, type or creation date. It then passes the new
 * object to the update method, so a field added there is also filled on create. The user-test,
 * evaluate-link and both category-statistics managers read stored data first; the others read
 * nothing.
 */
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.Site.Site;
using Volo.Abp.Domain.Services;

namespace QuaviNia.TaldeTia.AIStudy.Test.Manager;

public class TestsManager : DomainService
{
    /// <summary>
    /// The channel and type are set only here. UpdateAsync has no parameters for them, so they
    /// cannot be changed through this manager.
    /// </summary>
    public Task<Tests> CreateAsync(Guid channelId, string title, string code, string subTitle, string thumb, string synopsis, string prompts,
        CompleteType completeType, QuestionShowType questionShowType, int itemShowType, Guid? testShowId, string config, int status, int level, TestType type, int sort)
    {
        var model = new Tests { ChannelId = channelId, Type = type };
        return UpdateAsync(model, title, code, subTitle, thumb, synopsis, prompts, completeType, questionShowType, itemShowType, testShowId, config, status, level, sort);
    }

    /// <summary>
    /// Every editable field is overwritten with the value passed, null included, so a caller
    /// changing one field must pass the current values of all the others.
    /// </summary>
    public Task<Tests> UpdateAsync(Tests model, string title, string code, string subTitle, string thumb, string synopsis, string prompts,
        CompleteType completeType, QuestionShowType questionShowType, int itemShowType, Guid? testShowId, string config, int status, int level, int sort)
    {
        model.Title = title;
        model.Code = code;
        model.SubTitle = subTitle;
        model.Thumb = thumb;
        model.Synopsis = synopsis;
        model.Prompts = prompts;
        model.CompleteType = completeType;
        model.QuestionShowType = questionShowType;
        model.ItemShowType = itemShowType;
        model.TestShowId = testShowId;
        model.Config = config;
        model.Status = status;
        model.Level = level;
        model.Sort = sort;
        return Task.FromResult(model);
    }
}

public class QuestionsManager : DomainService
{
    public Task<Questions> CreateAsync(Guid testId, string title, string prompts, string successPrompts, string answer, int showTime, string showTestItems, int status, int sort)
    {
        // The new question gets only its test id before the shared update step fills in the rest.
        return UpdateAsync(new Questions { TestId = testId }, title, prompts, successPrompts, answer, showTime, showTestItems, status, sort);
    }

    /// <summary>
    /// Like the test update, this replaces every field. ShowTestItems and Answer are stored as the
    /// text passed, with no parsing or checking.
    /// </summary>
    public Task<Questions> UpdateAsync(Questions model, string title, string prompts, string successPrompts, string answer, int showTime, string showTestItems, int status, int sort)
    {
        model.Title = title;
        model.Prompts = prompts;
        model.SuccessPrompts = successPrompts;
        model.Answer = answer;
        model.ShowTime = showTime;
        model.ShowTestItems = showTestItems;
        model.Status = status;
        model.Sort = sort;
        return Task.FromResult(model);
    }
}

public class TestItemsManager : DomainService
{
    public Task<TestItems> CreateAsync(Guid testId, string title, string image, string video, string audio, int status, string config, int sort)
    {
        // The item's test id is fixed at creation; UpdateAsync cannot move an item to another
        // test.
        return UpdateAsync(new TestItems { TestId = testId }, title, image, video, audio, status, config, sort);
    }

    public Task<TestItems> UpdateAsync(TestItems model, string title, string image, string video, string audio, int status, string config, int sort)
    {
        model.Title = title;
        model.Image = image;
        model.Video = video;
        model.Audio = audio;
        model.Status = status;
        model.Config = config;
        model.Sort = sort;
        return Task.FromResult(model);
    }
}

public class TestShowsManager : DomainService
{
    public Task<TestShows> CreateAsync(Guid channelId, string title, string code, string subTitle, string thumb, string synopsis, string config, int status, int sort)
    {
        // CreateDate comes from DateTime.Now, the server's local clock, and is set only on create,
        // so updates keep it.
        var model = new TestShows { ChannelId = channelId, CreateDate = DateTime.Now };
        return UpdateAsync(model, title, code, subTitle, thumb, synopsis, config, status, sort);
    }

    public Task<TestShows> UpdateAsync(TestShows model, string title, string code, string subTitle, string thumb, string synopsis, string config, int status, int sort)
    {
        model.Title = title;
        model.Code = code;
        model.SubTitle = subTitle;
        model.Thumb = thumb;
        model.Synopsis = synopsis;
        model.Config = config;
        model.Status = status;
        model.Sort = sort;
        return Task.FromResult(model);
    }
}

public class TestCategoriesManager : DomainService
{
    /// <summary>
    /// One link per category id, sorted in the order given.
    /// </summary>
    public Task<List<TestCategories>> CreateAsync(Guid testId, List<Guid> categoryIds)
    {
        // Sort is the position in categoryIds, counted from 0: ids [a, b, c] give links a→0, b→1
        // and c→2. An empty list gives an empty result, and a repeated id gives two links for the
        // same category.
        return Task.FromResult(categoryIds.Select((categoryId, index) => new TestCategories { TestId = testId, CategoryId = categoryId, Sort = index }).ToList());
    }
}

public class TestResultManager : DomainService
{
    public Task<TestResult> CreateAsync(Guid testId, Guid userId, string result)
    {
        // Result is kept as the text passed, with no parsing.
        return Task.FromResult(new TestResult { TestId = testId, UserId = userId, Result = result });
    }
}

public class StoreTestManager : DomainService
{
    public Task<StoreTests> CreateAsync(Guid testId, Guid storeId)
    {
        return Task.FromResult(new StoreTests { TestId = testId, StoreId = storeId });
    }
}

public class CategoryLevelsManager : DomainService
{
    public Task<CategoryLevels> CreateAsync(Guid categoryId, int level)
    {
        return Task.FromResult(new CategoryLevels { CategoryId = categoryId, Level = level });
    }
}

public class EvaluateTestsManager : DomainService
{
    private readonly IEvaluateTestsRepository _evaluateTestsRepository;

    public EvaluateTestsManager(IEvaluateTestsRepository evaluateTestsRepository)
    {
        _evaluateTestsRepository = evaluateTestsRepository;
    }

    /// <summary>
    /// A new link of the test to the channel, or null when the link exists.
    /// </summary>
    public async Task<EvaluateTests> CreateAsync(Guid channelId, Guid testId)
    {
        // The query matches both ids together, so one test may be linked to several channels and
        // one channel to several tests, but not the same pair twice. Callers must check the result
        // for null before inserting.
        var existing = await _evaluateTestsRepository.FirstOrDefaultAsync(x => x.ChannelId == channelId && x.TestId == testId).ConfigureAwait(false);
        return existing == null ? new EvaluateTests { ChannelId = channelId, TestId = testId } : null;
    }
}

public class UserTestsManager : DomainService
{
    private readonly ITestsRepository _testsRepository;

    public UserTestsManager(ITestsRepository testsRepository)
    {
        _testsRepository = testsRepository;
    }

    /// <summary>
    /// The test given to the user, in the test's channel.
    /// </summary>
    public async Task<UserTests> CreateAsync(Guid userId, Guid testId, int testDate, UserTestType type)
    {
        // A missing test throws DataNotExistsErrorException named testId, which answers 404 with
        // "testId does not exist".
        var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == testId).ConfigureAwait(false)
                   ?? throw new DataNotExistsErrorException(nameof(testId));
        // The channel is copied from the stored test rather than taken from the caller, and every
        // new user test starts active.
        return new UserTests { ChannelId = test.ChannelId, UserId = userId, TestId = testId, TestDate = testDate, Type = type, IsActived = true };
    }

    public Task<UserTests> UpdateAsync(UserTests model, bool isTested)
    {
        // How the flag is kept is up to the entity's SetIsTested; this manager only passes it on.
        model.SetIsTested(isTested);
        return Task.FromResult(model);
    }
}

public class UserTestStatisticsManager : DomainService
{
    public Task<UserTestStatistics> CreateAsync(Guid userTestId, bool isRight, decimal correctPercent, decimal totalRating, int date)
    {
        // All values, including the percent and the date number, are stored as passed, with no
        // range check.
        return Task.FromResult(new UserTestStatistics { UserTestId = userTestId, IsRight = isRight, CorrectPercent = correctPercent, TotalRating = totalRating, Date = date });
    }
}

public class UserTestCategoryStatisticsManager : DomainService
{
    private readonly ICategoriesRepository _categoriesRepository;

    public UserTestCategoryStatisticsManager(ICategoriesRepository categoriesRepository)
    {
        _categoriesRepository = categoriesRepository;
    }

    /// <summary>
    /// A record in the category's channel.
    /// </summary>
    public async Task<UserTestCategoryStatistics> CreateAsync(Guid userId, Guid categoryId, decimal totalRating, ProficiencyLevel level, int date)
    {
        // The category must exist, and its ChannelId is copied onto the record. A missing category
        // throws DataNotExistsErrorException named categoryId (404).
        var category = await _categoriesRepository.FirstOrDefaultAsync(x => x.Id == categoryId).ConfigureAwait(false)
                       ?? throw new DataNotExistsErrorException(nameof(categoryId));
        return new UserTestCategoryStatistics { ChannelId = category.ChannelId, UserId = userId, CategoryId = categoryId, TotalRating = totalRating, Level = level, Date = date };
    }
}

public class UserTestCategoryWeekStatisticsManager : DomainService
{
    private readonly ICategoriesRepository _categoriesRepository;

    public UserTestCategoryWeekStatisticsManager(ICategoriesRepository categoriesRepository)
    {
        _categoriesRepository = categoriesRepository;
    }

    /// <summary>
    /// A record in the category's channel.
    /// </summary>
    public async Task<UserTestCategoryWeekStatistics> CreateAsync(Guid userId, Guid categoryId, decimal totalRating, ProficiencyLevel level, int startDate, int endDate, int week)
    {
        // Same lookup and channel rule as the all-time category statistics. The week number and
        // its start and end dates are stored exactly as passed.
        var category = await _categoriesRepository.FirstOrDefaultAsync(x => x.Id == categoryId).ConfigureAwait(false)
                       ?? throw new DataNotExistsErrorException(nameof(categoryId));
        return new UserTestCategoryWeekStatistics
        {
            ChannelId = category.ChannelId, UserId = userId, CategoryId = categoryId, TotalRating = totalRating, Level = level,
            StartDate = startDate, EndDate = endDate, Week = week
        };
    }
}
