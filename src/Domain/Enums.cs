namespace QuaviNia.TaldeTia.AIStudy.Enum;

/// <summary>
/// Who owns a test: the system, or a store.
/// </summary>
public enum TestType
{
    System,
    Store
}

/// <summary>
/// How a test came to a user: copied from the channel's evaluation tests, or assigned by a store.
/// </summary>
public enum UserTestType
{
    Evaluate,
    Store
}

/// <summary>
/// The order in which a test's questions are shown.
/// </summary>
public enum QuestionShowType
{
    Sequence,
    Random
}

/// <summary>
/// When a test is complete: after any right answer (All), or once every question is answered
/// right (AllRight).
/// </summary>
public enum CompleteType
{
    All,
    AllRight
}

public enum ProficiencyLevel
{
    Entry
}

public enum PasswordCardStatus
{
    Opening,
    Used
}

public enum ValidityPeriodType
{
    Day,
    Week,
    Month,
    Year
}
