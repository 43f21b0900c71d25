/*
 * Defines the admin-side request and response shapes for category levels, evaluation tests, user
 * tests, test shows, results, statistics, items and questions. Create DTOs extend the matching
 * update DTO and add the owning ChannelId or TestId, which is fixed at creation. Create, Update
 * and Page response DTOs each inherit one base DTO unchanged, so a field added to the base appears
 * in all three. Page requests derive from PageRequestDto or PagedAndSortedResultRequestDto and add
 * filters; nullable filters can be left unset. Config dictionaries are free-form settings that the
 * matching entities keep as JSON text.
 */
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using QuaviNia.TaldeTia.Site.Common;

namespace QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;

/// <summary>
/// Pairs a category with a numeric level, the same two fields the CategoryLevels entity stores.
/// </summary>
public class CategoryLevelsCreateDto
{
    public Guid CategoryId { get; set; }
    public int Level { get; set; }
}

/// <summary>
/// Adds a channel filter to the base paging fields, so category levels are listed one channel at a
/// time.
/// </summary>
public class CategoryLevelsPageRequestDto : PageRequestDto
{
    public Guid ChannelId { get; set; }
}

/// <summary>
/// Is a category row (Title, ICO, Layer, ParentId, Sort) combined with its Level.
/// </summary>
public class CategoryLevelsPageResponseDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string ICO { get; set; }
    public int Layer { get; set; }
    public Guid? ParentId { get; set; }
    public int Sort { get; set; }
    public int Level { get; set; }
}

/// <summary>
/// Create and delete both identify an evaluation link by the ChannelId and TestId pair stored on
/// EvaluateTests, not by the link's own Id.
/// </summary>
public class EvaluateTestsCreateDto
{
    public Guid ChannelId { get; set; }
    public Guid TestId { get; set; }
}

public class EvaluateTestsDeleteDto
{
    public Guid ChannelId { get; set; }
    public Guid TestId { get; set; }
}

public class EvaluateTestsPageRequestDto : PagedAndSortedResultRequestDto
{
    public Guid ChannelId { get; set; }
}

/// <summary>
/// Carries test fields that exist on the Tests entity, such as Description, Cover, TimeLimit,
/// IsCompulsory and TenantId. Categories appear twice: as plain CategoryIds and as
/// AnswerTestCategoryDto objects.
/// </summary>
public class EvaluateTestsPageResponseDto
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Cover { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
    public TestType Type { get; set; }
    public int TimeLimit { get; set; }
    public bool IsCompulsory { get; set; }
    public Guid? TestId { get; set; }
    public int? ShowType { get; set; }
    public Guid? TenantId { get; set; }
    public List<Guid> CategoryIds { get; set; }
    public List<AnswerTestCategoryDto> Categories { get; set; }
}

/// <summary>
/// Names a channel and a user. UserTestType.Evaluate marks user tests that were copied from a
/// channel's evaluation tests.
/// </summary>
public class CopyToUserTestsRequestDto
{
    public Guid ChannelId { get; set; }
    public Guid UserId { get; set; }
}

/// <summary>
/// CategoryIds starts as an empty list, so a request that omits it yields an empty list rather than
/// null.
/// </summary>
public class TestCategoriesCreateDto
{
    public Guid TestId { get; set; }
    public List<Guid> CategoryIds { get; set; } = new();
}

/// <summary>
/// Mirrors the UserTests entity but leaves out its audit fields except CreationTime. TestDate is an
/// int, which the entity documents as yyyyMMdd.
/// </summary>
public class UserTestsDto
{
    public Guid Id { get; set; }
    public Guid ChannelId { get; set; }
    public Guid UserId { get; set; }
    public Guid TestId { get; set; }
    public int TestDate { get; set; }
    public UserTestType Type { get; set; }
    public bool IsTested { get; set; }
    public DateTime CreationTime { get; set; }
}

/// <summary>
/// These three responses add no fields, so they serialize exactly like UserTestsDto.
/// </summary>
public class UserTestsCreateResponseDto : UserTestsDto { }
public class UserTestsUpdateResponseDto : UserTestsDto { }
public class UserTestsPageResponseDto : UserTestsDto { }

/// <summary>
/// Create takes only the user, the test and how the test came to the user. ChannelId, TestDate and
/// IsTested appear only on the response.
/// </summary>
public class UserTestsCreateDto
{
    public Guid UserId { get; set; }
    public Guid TestId { get; set; }
    public UserTestType Type { get; set; }
}

/// <summary>
/// The tested flag is the only field that can change, and it is the value UserTests.SetIsTested
/// writes.
/// </summary>
public class UserTestsUpdateDto
{
    public bool IsTested { get; set; }
}

/// <summary>
/// UserId and IsTested are nullable, so either can be left unset. ChannelId is a plain Guid and is
/// always part of the request.
/// </summary>
public class UserTestsPageRequestDto : PageRequestDto
{
    public Guid ChannelId { get; set; }
    public Guid? UserId { get; set; }
    public bool? IsTested { get; set; }
}

/// <summary>
/// Keyword and the nullable StartTime and EndTime are the filters. CurrentUser is created empty, so
/// its OrganizationId stays null unless it is set.
/// </summary>
public class TestResultPageRequestDto : PagedAndSortedResultRequestDto
{
    public string Keyword { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public TestResultPageRequestDtoCurrentUser CurrentUser { get; set; } = new();
}

/// <summary>
/// The organization whose users' results are listed.
/// </summary>
public class TestResultPageRequestDtoCurrentUser
{
    public Guid? OrganizationId { get; set; }
}

/// <summary>
/// Returns one result row with the user's name and the test's name next to their ids.
/// </summary>
public class TestResultPageResponseDto
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string UserName { get; set; }
    public string TestName { get; set; }
    public DateTime CreateTime { get; set; }
}

/// <summary>
/// Mirrors TestShows without TestId and ShowType. Config is a dictionary here but JSON text on the
/// entity.
/// </summary>
public class TestShowsDto
{
    public Guid Id { get; set; }
    public Guid ChannelId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public string SubTitle { get; set; }
    public string Thumb { get; set; }
    public string Synopsis { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
    public DateTime CreateDate { get; set; }
}

public class TestShowsCreateResponseDto : TestShowsDto { }
public class TestShowsUpdateResponseDto : TestShowsDto { }
public class TestShowsPageResponseDto : TestShowsDto { }

/// <summary>
/// The create shape is this one plus ChannelId, so a show's channel cannot be changed through
/// update.
/// </summary>
public class TestShowsUpdateDto
{
    public string Title { get; set; }
    public string Code { get; set; }
    public string SubTitle { get; set; }
    public string Thumb { get; set; }
    public string Synopsis { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
}

public class TestShowsCreateDto : TestShowsUpdateDto
{
    public Guid ChannelId { get; set; }
}

/// <summary>
/// Status and Keyword are optional filters within one channel.
/// </summary>
public class TestShowsPageRequestDto : PageRequestDto
{
    public Guid ChannelId { get; set; }
    public int? Status { get; set; }
    public string Keyword { get; set; }
}

/// <summary>
/// ProficiencyLevel declares only Entry. TotalRating is a decimal and Date an int, matching the
/// UserTestCategoryStatistics entity.
/// </summary>
public class UserTestCategoryStatisticsCreateDto
{
    public Guid UserId { get; set; }
    public Guid CategoryId { get; set; }
    public decimal TotalRating { get; set; }
    public ProficiencyLevel Level { get; set; }
    public int Date { get; set; }
}

/// <summary>
/// Adds the record's Id and ChannelId to the create fields. Create itself takes no ChannelId.
/// </summary>
public class UserTestCategoryStatisticsCreateResponseDto : UserTestCategoryStatisticsCreateDto
{
    public Guid Id { get; set; }
    public Guid ChannelId { get; set; }
}

/// <summary>
/// StartDate and EndDate are non-nullable ints, so unlike UserId they cannot be left unset.
/// </summary>
public class UserTestCategoryStatisticsPageRequestDto : PageRequestDto
{
    public Guid ChannelId { get; set; }
    public Guid? UserId { get; set; }
    public int StartDate { get; set; }
    public int EndDate { get; set; }
}

public class UserTestCategoryStatisticsPageResponseDto : UserTestCategoryStatisticsCreateDto
{
    public string UserName { get; set; }
    public string CategoryTitle { get; set; }
}

/// <summary>
/// Matches the UserTestCategoryWeekStatistics entity without ChannelId. A record spans StartDate to
/// EndDate and carries a Week number.
/// </summary>
public class UserTestCategoryWeekStatisticsCreateDto
{
    public Guid UserId { get; set; }
    public Guid CategoryId { get; set; }
    public decimal TotalRating { get; set; }
    public ProficiencyLevel Level { get; set; }
    public int StartDate { get; set; }
    public int EndDate { get; set; }
    public int Week { get; set; }
}

public class UserTestCategoryWeekStatisticsCreateResponseDto : UserTestCategoryWeekStatisticsCreateDto
{
    public Guid Id { get; set; }
    public Guid ChannelId { get; set; }
}

public class UserTestCategoryWeekStatisticsPageRequestDto : PageRequestDto
{
    public Guid ChannelId { get; set; }
    public Guid? UserId { get; set; }
    public int StartDate { get; set; }
    public int EndDate { get; set; }
}

public class UserTestCategoryWeekStatisticsPageResponseDto : UserTestCategoryWeekStatisticsCreateDto
{
    public string UserName { get; set; }
    public string CategoryTitle { get; set; }
}

public class UserTestStatisticsCreateDto
{
    public Guid UserTestId { get; set; }
    public bool IsRight { get; set; }
    public decimal CorrectPercent { get; set; }
    public decimal TotalRating { get; set; }
    public int Date { get; set; }
}

public class UserTestStatisticsCreateResponseDto : UserTestStatisticsCreateDto
{
    public Guid Id { get; set; }
}

/// <summary>
/// Has its own paging rather than PageRequestDto. CurrentPage defaults to 1 and MaxResultCount to 0
/// when they are not sent.
/// </summary>
public class UserTestStatisticsPageRequestDto
{
    public int CurrentPage { get; set; } = 1;
    public int MaxResultCount { get; set; }
}

/// <summary>
/// Returns one row per user. TotalAnswered is a long, while SimulateCount is an int and FinishPer a
/// decimal.
/// </summary>
public class UserTestStatisticsPageResponseDto
{
    public Guid UserId { get; set; }
    public string UserName { get; set; }
    public int SimulateCount { get; set; }
    public long TotalAnswered { get; set; }
    public decimal FinishPer { get; set; }
}

/// <summary>
/// Image, Video and Audio are URL strings here, as on the TestItems entity. The update shape takes
/// a TestItemsMediaDto for each of them instead.
/// </summary>
public class TestItemsDto
{
    public Guid Id { get; set; }
    public Guid TestId { get; set; }
    public string Title { get; set; }
    public string Image { get; set; }
    public string Video { get; set; }
    public string Audio { get; set; }
    public int Status { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Sort { get; set; }
}

public class TestItemsCreateResponseDto : TestItemsDto { }
public class TestItemsUpdateResponseDto : TestItemsDto { }
public class TestItemsPageResponseDto : TestItemsDto { }

/// <summary>
/// An item's image, video or audio: a file (Id) or a URL.
/// </summary>
public class TestItemsMediaDto
{
    public Guid? Id { get; set; }
    public string Url { get; set; }
}

/// <summary>
/// Each media field names either a file Id or a Url, so a response exposes only the resulting
/// string.
/// </summary>
public class TestItemsUpdateDto
{
    public string Title { get; set; }
    public TestItemsMediaDto Image { get; set; }
    public TestItemsMediaDto Video { get; set; }
    public TestItemsMediaDto Audio { get; set; }
    public int Status { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Sort { get; set; }
}

public class TestItemsCreateDto : TestItemsUpdateDto
{
    public Guid TestId { get; set; }
}

/// <summary>
/// Lists one test's items, with optional Status and Keyword filters.
/// </summary>
public class TestItemsPageRequestDto : PageRequestDto
{
    public Guid TestId { get; set; }
    public int? Status { get; set; }
    public string Keyword { get; set; }
}

/// <summary>
/// Prompts, SuccessPrompts, Answer and ShowTestItems are typed here but are JSON text on the
/// Questions entity.
/// </summary>
public class QuestionsDto
{
    public Guid Id { get; set; }
    public Guid TestId { get; set; }
    public string Title { get; set; }
    public List<QuestionPromptsDto> Prompts { get; set; }
    public List<QuestionSuccessPromptsDto> SuccessPrompts { get; set; }
    public QuestionAnswerDto Answer { get; set; }
    public int ShowTime { get; set; }
    public List<Guid> ShowTestItems { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
}

public class QuestionsCreateResponseDto : QuestionsDto { }
public class QuestionsUpdateResponseDto : QuestionsDto { }
public class QuestionsPageResponseDto : QuestionsDto { }
public class QuestionsListDto : QuestionsDto { }

/// <summary>
/// Unlike QuestionsDto, this adds a Timbre, the voice for spoken prompts. None of the question
/// response DTOs return it.
/// </summary>
public class QuestionsUpdateDto
{
    public string Title { get; set; }
    public List<QuestionPromptsDto> Prompts { get; set; }
    public List<QuestionSuccessPromptsDto> SuccessPrompts { get; set; }
    public QuestionAnswerDto Answer { get; set; }
    public int ShowTime { get; set; }
    public List<Guid> ShowTestItems { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
    public TestTimbreDto Timbre { get; set; }
}

/// <summary>
/// Adds the owning TestId, so a question's test is fixed at creation.
/// </summary>
public class QuestionsCreateDto : QuestionsUpdateDto
{
    public Guid TestId { get; set; }
}

public class QuestionsPageRequestDto : PageRequestDto
{
    public Guid TestId { get; set; }
    public int? Status { get; set; }
    public string Keyword { get; set; }
}
