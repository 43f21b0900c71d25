namespace QuaviNia.TaldeTia.AIStudy.Test.Dtos;

/// <summary>
/// A prompt of a question: free text (no Id) or a file (Id), optionally spoken (Audio is the
/// spoken prompt's URL).
/// </summary>
public class QuestionPromptsDto
{
    public Guid? Id { get; set; }
    public string Text { get; set; }
    public string Url { get; set; }
    public string Audio { get; set; }
    public bool IsAudio { get; set; }
}

/// <summary>
/// A prompt shown when a question is answered, as QuestionPromptsDto.
/// </summary>
public class QuestionSuccessPromptsDto
{
    public Guid? Id { get; set; }
    public string Text { get; set; }
    public string Url { get; set; }
    public string Audio { get; set; }
    public bool IsAudio { get; set; }
}

/// <summary>
/// A question's expected answer: groups of test item ids, in order.
/// </summary>
public class QuestionAnswerDto
{
    public List<QuestionAnswerDtoAnswer> Answers { get; set; } = new();
}

public class QuestionAnswerDtoAnswer
{
    public List<Guid> AnswerItems { get; set; } = new();
}

/// <summary>
/// A prompt of a test, as QuestionPromptsDto.
/// </summary>
public class TestPromptsDto
{
    public Guid? Id { get; set; }
    public string Text { get; set; }
    public string Url { get; set; }
    public string Audio { get; set; }
    public bool IsAudio { get; set; }
}

/// <summary>
/// The voice for spoken prompts: a timbre and the speed and volume (negative for the default).
/// </summary>
public class TestTimbreDto
{
    public Guid Id { get; set; }
    public Guid ThirdPartyAppConfigId { get; set; }
    public int SpeedOfSpeech { get; set; }
    public int Volume { get; set; }
}

public class AnswerTestCategoryDto
{
    public Guid CategoryId { get; set; }
}

public class TestResultDto { }
public class TestResultCreateDto { }
public class TestResultUpdateDto { }
public class UserTestStatisticsDto { }
public class UserTestStatisticsUpdateDto { }
public class UserTestCategoryWeekStatisticsUpdateDto { }
