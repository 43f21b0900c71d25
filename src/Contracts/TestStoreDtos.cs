/*
 * Defines the store-side shapes for tests, category links, user test assignment, results and
 * statistics. Several types only inherit their admin counterparts, which gives store services
 * their own type names with identical fields. TestsCreateDto holds the editable test fields plus
 * CategoryIds and a Timbre for spoken prompts. TestsUpdateDto has the same shape.
 */
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;

namespace QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;

public class TestCategoriesCreateDto : Admin.Dtos.TestCategoriesCreateDto { }

/// <summary>
/// Takes lists of user ids and test ids for one channel. Neither list has an initializer, so either
/// can arrive as null.
/// </summary>
public class UserTestsCreateDto
{
    public Guid ChannelId { get; set; }
    public List<Guid> UserIds { get; set; }
    public List<Guid> TestIds { get; set; }
}

/// <summary>
/// Unlike the admin request, it has no CurrentUser organization filter.
/// </summary>
public class TestResultPageRequestDto : PagedAndSortedResultRequestDto
{
    public string Keyword { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

public class TestResultPageResponseDto : Admin.Dtos.TestResultPageResponseDto { }

public class UserTestStatisticsPageRequestDto : Admin.Dtos.UserTestStatisticsPageRequestDto { }

public class UserTestStatisticsPageResponseDto : Admin.Dtos.UserTestStatisticsPageResponseDto { }

/// <summary>
/// Categories are TestsDtoCategory objects here, while the create and update shapes take plain
/// CategoryIds.
/// </summary>
public class TestsDto
{
    public Guid Id { get; set; }
    public Guid ChannelId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public string SubTitle { get; set; }
    public string Thumb { get; set; }
    public string Synopsis { get; set; }
    public List<TestPromptsDto> Prompts { get; set; }
    public CompleteType CompleteType { get; set; }
    public QuestionShowType QuestionShowType { get; set; }
    public int ItemShowType { get; set; }
    public Guid? TestShowId { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Status { get; set; }
    public int Level { get; set; }
    public TestType Type { get; set; }
    public int Sort { get; set; }
    public List<TestsDtoCategory> Categories { get; set; }
}

public class TestsDtoCategory
{
    public Guid CategoryId { get; set; }
}

public class TestsCreateResponseDto : TestsDto { }
public class TestsUpdateResponseDto : TestsDto { }
public class TestsPageResponseDto : TestsDto { }

public class TestsCreateDto
{
    public Guid ChannelId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public string SubTitle { get; set; }
    public string Thumb { get; set; }
    public string Synopsis { get; set; }
    public List<TestPromptsDto> Prompts { get; set; }
    public CompleteType CompleteType { get; set; }
    public QuestionShowType QuestionShowType { get; set; }
    public int ItemShowType { get; set; }
    public Guid? TestShowId { get; set; }
    public Dictionary<string, object> Config { get; set; }
    public int Status { get; set; }
    public int Level { get; set; }
    public int Sort { get; set; }
    public List<Guid> CategoryIds { get; set; } = new();
    /// <summary>
    /// Is the voice for spoken prompts. PromptTextToAudioThirdPartyAppConfigValueErrorException's
    /// message states that a spoken prompt needs a timbre.
    /// </summary>
    public TestTimbreDto Timbre { get; set; }
}

/// <summary>
/// Adds nothing to create, so ChannelId is part of the update shape as well.
/// </summary>
public class TestsUpdateDto : TestsCreateDto { }
