/*
 * Stores a user's answers to a test assigned to them and marks that assignment as taken. The
 * answers are serialized to JSON and passed, with the test and user IDs, to TestResultManager to
 * build the result, which is then inserted.
 */
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.TaldeTia.AIStudy.Test.App.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Helper;
using QuaviNia.TaldeTia.Site.Exceptions;

namespace QuaviNia.TaldeTia.AIStudy.Test;

public class TestResultAppService : AIStudyAppService, ITestResultAppService
{
    private readonly ITestResultRepository _testResultRepository;
    private readonly IUserTestsRepository _userTestsRepository;
    private readonly TestResultManager _testResultManager;
    public TestResultAppService(ITestResultRepository testResultRepository,
        IUserTestsRepository userTestsRepository,
        TestResultManager testResultManager)
    {
        _testResultRepository = testResultRepository;
        _userTestsRepository = userTestsRepository;
        _testResultManager = testResultManager;
    }

    /// <summary>
    /// Runs as one unit of work, so the inserted result and the IsTested change are saved together.
    /// </summary>
    [UnitOfWork]
    public async Task InsertAsync(UserTestAnswerDto input)
    {
        if (input.Result == null || !input.Result.Any())
        {
            throw new ParameterValueErrorException(nameof(input.Result));
        }

        // Matching on both Id and the current user means an assignment belonging to someone else
        // is reported as not existing.
        var userTest = await _userTestsRepository.FirstOrDefaultAsync(x => x.Id == input.Id && x.UserId == CurrentUser.Id).ConfigureAwait(false);

        if (userTest == null)
        {
            throw new DataNotExistsErrorException(nameof(input.Id));
        }

        // Value assumes an authenticated caller and throws when CurrentUser.Id is null.
        var testResult = await _testResultManager.CreateAsync(userTest.TestId, CurrentUser.Id!.Value
            , JsonHelper.SerializeObject(input.Result)).ConfigureAwait(false);

        testResult = await _testResultRepository.InsertAsync(testResult).ConfigureAwait(false);

        userTest.SetIsTested(true);

        userTest = await _userTestsRepository.UpdateAsync(userTest).ConfigureAwait(false);
    }
}
