/*
 * Defines the learner-side shapes: submitted answers, the outcome of checking an answer, and a
 * user test expanded with its test's fields, items, questions and level statistic. Nested types
 * are named after their parent plus a suffix. Most list and object members are initialized, so
 * they serialize as empty values instead of null when nothing is added.
 */
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;

namespace QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;

/// <summary>
/// A learner's answers to a user test (Id): per question, the chosen test item ids.
/// </summary>
public class UserTestAnswerDto
{
    /// <summary>
    /// Result has no initializer, unlike AnswerItems, so it is null when the caller omits it.
    /// </summary>
    public Guid Id { get; set; }
    public List<UserTestAnswerDtoResult> Result { get; set; }
}

public class UserTestAnswerDtoResult
{
    public Guid Id { get; set; }
    public List<Guid> AnswerItems { get; set; } = new();
}

/// <summary>
/// IsQuestionComplate and IsTestComplate are reported separately from IsRight. Question carries a
/// single prompt together with the question Id.
/// </summary>
public class CheckAnswerResponseDto
{
    public CheckAnswerResponseDtoQuestion Question { get; set; }
    public bool IsRight { get; set; }
    public bool IsQuestionComplate { get; set; }
    public bool IsTestComplate { get; set; }
}

public class CheckAnswerResponseDtoQuestion
{
    public Guid Id { get; set; }
    public QuestionPromptsDto Prompt { get; set; }
}

/// <summary>
/// Reuses the admin page request with identical fields: ChannelId plus the optional UserId and
/// IsTested.
/// </summary>
public class UserTestsPageRequestDto : Admin.Dtos.UserTestsPageRequestDto { }

/// <summary>
/// A user test with its test's fields, items, questions and level statistic.
/// </summary>
public class UserTestsPageResponseDto
{
    public Guid Id { get; set; }
    public DateTime CreationTime { get; set; }
    public Guid? CreatorId { get; set; }
    public DateTime? LastModificationTime { get; set; }
    public Guid? LastModifierId { get; set; }
    public bool IsDeleted { get; set; }
    public Guid? DeleterId { get; set; }
    public DateTime? DeletionTime { get; set; }
    public bool IsActived { get; set; }
    public Guid? CompanyId { get; set; }
    public Guid ChannelId { get; set; }
    public Guid UserId { get; set; }
    public Guid TestId { get; set; }
    public int TestDate { get; set; }
    public UserTestType Type { get; set; }
    public bool IsTested { get; set; }
    public bool IsView { get; set; }
    public string Title { get; set; }
    public string Describe { get; set; }
    public string QuestionDesc { get; set; }
    public string Banner { get; set; }
    /// <summary>
    /// Holds the test's TestType, because the name Type already holds the user test's UserTestType.
    /// </summary>
    public TestType Type2 { get; set; }
    public int VersionType { get; set; }
    public QuestionShowType QuestionShowType { get; set; }
    public CompleteType CompleteType { get; set; }
    public List<UserTestsPageResponseDtoItem> Items { get; set; } = new();
    public List<UserTestsPageResponseDtoQuestion> Questions { get; set; } = new();
    /// <summary>
    /// Starts as an empty object, so Title is null and Level is Entry until it is filled in.
    /// </summary>
    public UserTestsPageResponseDtoStatistic Statistic { get; set; } = new();
}

public class UserTestsPageResponseDtoItem
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public string Image { get; set; }
    public string Video { get; set; }
    public string Audio { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Sort { get; set; }
}

public class UserTestsPageResponseDtoQuestion
{
    public Guid Id { get; set; }
    public string Title { get; set; }
    public List<QuestionPromptsDto> Prompts { get; set; } = new();
    public List<QuestionSuccessPromptsDto> SuccessPrompts { get; set; } = new();
    public QuestionAnswerDto Answer { get; set; } = new();
    public int ShowTime { get; set; }
    public List<Guid> ShowTestItems { get; set; } = new();
    public int Sort { get; set; }
}

public class UserTestsPageResponseDtoStatistic
{
    public string Title { get; set; }
    public ProficiencyLevel Level { get; set; }
}

/// <summary>
/// Is the element type returned by GetCategoryLatestByUserIdAsync. Unlike the admin response, it
/// has no Id or ChannelId.
/// </summary>
public class UserTestCategoryStatisticsDto
{
    public Guid UserId { get; set; }
    public Guid CategoryId { get; set; }
    public decimal TotalRating { get; set; }
    public ProficiencyLevel Level { get; set; }
    public int Date { get; set; }
}
