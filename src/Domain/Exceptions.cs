/*
 * Declares the AIStudy business errors as ABP BusinessException subclasses. Each passes a fixed
 * code under the AIStudy: prefix and an English message. Some take a card number, name or title
 * and insert it only into the message, so the code stays the same whatever argument is given.
 */
using Volo.Abp;

namespace QuaviNia.TaldeTia.AIStudy.Exceptions;

public class OnlyCanSelectSystemTestErrorException : BusinessException
{
    public OnlyCanSelectSystemTestErrorException()
        : base("AIStudy:OnlyCanSelectSystemTest", "Only a system test can be used here")
    {
    }
}

public class PromptTextToAudioThirdPartyAppConfigValueErrorException : BusinessException
{
    public PromptTextToAudioThirdPartyAppConfigValueErrorException()
        : base("AIStudy:PromptTextToAudioThirdPartyAppConfigValueError", "A spoken prompt needs a timbre")
    {
    }
}

/// <summary>
/// The title is inserted into the message only, so callers that match on the error should use the
/// code.
/// </summary>
public class TestShowInUseErrorException : BusinessException
{
    public TestShowInUseErrorException(string title)
        : base("AIStudy:TestShowInUse", $"The test show {title} is used by a test")
    {
    }
}

/// <summary>
/// Takes no arguments, so the message names neither the test nor the store.
/// </summary>
public class TestNotBelongTheStoreErrorException : BusinessException
{
    public TestNotBelongTheStoreErrorException()
        : base("AIStudy:TestNotBelongTheStore", "The test does not belong to the store")
    {
    }
}

public class PasswordCardNoErrorException : BusinessException
{
    /// <summary>
    /// The given card number is inserted into the message, which covers both a wrong number and a
    /// wrong password.
    /// </summary>
    public PasswordCardNoErrorException(string cardNo)
        : base("AIStudy:PasswordCardNoError", $"The card {cardNo} or its password is wrong")
    {
    }
}

public class PasswordCardIsUsedErrorException : BusinessException
{
    public PasswordCardIsUsedErrorException(string name)
        : base("AIStudy:PasswordCardIsUsed", $"The card ({name}) is used")
    {
    }
}

public class PasswordCardCantUseErrorException : BusinessException
{
    public PasswordCardCantUseErrorException(string name)
        : base("AIStudy:PasswordCardCantUse", $"The card ({name}) can't be used")
    {
    }
}

public class PasswordCardUpdateUsedErrorException : BusinessException
{
    /// <summary>
    /// Takes the card name, which is shown in parentheses in the message.
    /// </summary>
    public PasswordCardUpdateUsedErrorException(string name)
        : base("AIStudy:PasswordCardUpdateUsed", $"A card ({name}) can't be set to used here")
    {
    }
}
