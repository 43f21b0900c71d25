using QuaviNia.TaldeTia.AIStudy.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.TaldeTia.AIStudy.Test;

/// <summary>
/// A test. Prompts and Config are JSON text. Name, Describe, Cover and the other members that no
/// service here sets are written by other parts of the platform.
/// </summary>
public class Tests : FullAuditedAggregateRoot<Guid>
{
    public Guid ChannelId { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public string SubTitle { get; set; }
    public string Thumb { get; set; }
    public string Synopsis { get; set; }
    public string Prompts { get; set; }
    public CompleteType CompleteType { get; set; }
    public QuestionShowType QuestionShowType { get; set; }
    public int ItemShowType { get; set; }
    public Guid? TestShowId { get; set; }
    public string Config { get; set; }
    public int Status { get; set; }
    public int Level { get; set; }
    public TestType Type { get; set; }
    public int Sort { get; set; }
    public Guid UserId { get; set; }
    public Guid? OrganizationId { get; set; }
    public Guid? StoreId { get; set; }
    public Guid? TenantId { get; set; }
    public string Name { get; set; }
    public string Describe { get; set; }
    public string Description { get; set; }
    public string QuestionDesc { get; set; }
    public string Banner { get; set; }
    public string Cover { get; set; }
    public int VersionType { get; set; }
    public int TimeLimit { get; set; }
    public bool IsCompulsory { get; set; }
}

/// <summary>
/// A question of a test. Prompts, SuccessPrompts, Answer and ShowTestItems are JSON text.
/// </summary>
public class Questions : FullAuditedAggregateRoot<Guid>
{
    public Guid TestId { get; set; }
    public string Title { get; set; }
    public string Prompts { get; set; }
    public string SuccessPrompts { get; set; }
    public string Answer { get; set; }
    public int ShowTime { get; set; }
    public string ShowTestItems { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
}

/// <summary>
/// An item of a test, with the URLs of its media. Config is JSON text.
/// </summary>
public class TestItems : FullAuditedAggregateRoot<Guid>
{
    public Guid TestId { get; set; }
    public string Title { get; set; }
    public string Image { get; set; }
    public string Video { get; set; }
    public string Audio { get; set; }
    public int Status { get; set; }
    public string Config { get; set; }
    public int Sort { get; set; }
}

/// <summary>
/// A user's submitted answers (JSON text) to a test.
/// </summary>
public class TestResult : FullAuditedAggregateRoot<Guid>
{
    public Guid TestId { get; set; }
    public Guid UserId { get; set; }
    public string Result { get; set; }
}

/// <summary>
/// How a test is shown. Config is JSON text; TestId and ShowType are written by other parts of
/// the platform.
/// </summary>
public class TestShows : FullAuditedAggregateRoot<Guid>
{
    public Guid ChannelId { get; set; }
    public Guid TestId { get; set; }
    public int ShowType { get; set; }
    public string Title { get; set; }
    public string Code { get; set; }
    public string SubTitle { get; set; }
    public string Thumb { get; set; }
    public string Synopsis { get; set; }
    public string Config { get; set; }
    public int Status { get; set; }
    public int Sort { get; set; }
    public DateTime CreateDate { get; set; }
}

/// <summary>
/// A link of a test to a category.
/// </summary>
public class TestCategories : FullAuditedAggregateRoot<Guid>
{
    public Guid TestId { get; set; }
    public Guid CategoryId { get; set; }
    public int Sort { get; set; }
}

public class TestTags : FullAuditedAggregateRoot<Guid>
{
}

/// <summary>
/// A test given to a user on a date (yyyyMMdd).
/// </summary>
public class UserTests : FullAuditedAggregateRoot<Guid>
{
    public Guid ChannelId { get; set; }
    public Guid UserId { get; set; }
    public Guid TestId { get; set; }
    public int TestDate { get; set; }
    public UserTestType Type { get; set; }
    public bool IsTested { get; set; }
    public bool IsActived { get; set; }
    public Guid? CompanyId { get; set; }
    public string TestType { get; set; }

    public void SetIsTested(bool isTested)
    {
        IsTested = isTested;
    }
}

public class UserTestStatistics : FullAuditedAggregateRoot<Guid>
{
    public Guid UserTestId { get; set; }
    public bool IsRight { get; set; }
    public decimal CorrectPercent { get; set; }
    public decimal TotalRating { get; set; }
    public int Date { get; set; }
}

public class UserTestCategoryStatistics : FullAuditedAggregateRoot<Guid>
{
    public Guid ChannelId { get; set; }
    public Guid UserId { get; set; }
    public Guid CategoryId { get; set; }
    public decimal TotalRating { get; set; }
    public ProficiencyLevel Level { get; set; }
    public int Date { get; set; }
}

public class UserTestCategoryWeekStatistics : FullAuditedAggregateRoot<Guid>
{
    public Guid ChannelId { get; set; }
    public Guid UserId { get; set; }
    public Guid CategoryId { get; set; }
    public decimal TotalRating { get; set; }
    public ProficiencyLevel Level { get; set; }
    public int StartDate { get; set; }
    public int EndDate { get; set; }
    public int Week { get; set; }
}

/// <summary>
/// A link of a test to a channel's evaluation tests.
/// </summary>
public class EvaluateTests : FullAuditedAggregateRoot<Guid>
{
    public Guid ChannelId { get; set; }
    public Guid TestId { get; set; }
}

public class CategoryLevels : FullAuditedAggregateRoot<Guid>
{
    public Guid CategoryId { get; set; }
    public int Level { get; set; }

    public void SetLevel(int level)
    {
        Level = level;
    }
}

/// <summary>
/// A link of a test to the store that owns it.
/// </summary>
public class StoreTests : FullAuditedAggregateRoot<Guid>
{
    public Guid TestId { get; set; }
    public Guid StoreId { get; set; }
}
