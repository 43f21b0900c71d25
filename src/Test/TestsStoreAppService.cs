/*
 * Exposes create, read, update and delete of System-type tests to users of a store, keyed by
 * channel. Each call first resolves the current store user for the channel. Calls on an existing
 * test then require that it exists, is of System type and has a StoreTests row linking it to that
 * store. Insert and update rebuild the test's prompt list: new text prompts flagged as audio are
 * voiced through the Baidu speech client and uploaded as mp3 bytes, and prompts that carry an Id
 * copy their URL and fallback title from the file record. The list and config are serialized to
 * JSON and passed to TestsManager, then persisted, followed by the category links and, on insert,
 * the store link.
 */
using Baidu.Aip.Speech;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AICharacter.Character;
using QuaviNia.TaldeTia.AIStudy.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using QuaviNia.TaldeTia.FileSystem.File;
using QuaviNia.TaldeTia.Helper;
using QuaviNia.TaldeTia.Site.Common;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.Site.File;
using QuaviNia.TaldeTia.Site.File.Admin.Dtos;
using QuaviNia.TaldeTia.Store.Store;
using QuaviNia.TaldeTia.Store.Store.Store.Dtos;
using System.Collections.Generic;

namespace QuaviNia.TaldeTia.AIStudy.Test;

/// <summary>
/// 试卷
/// </summary>
public class TestsStoreAppService : AIStudyAppService, ITestsStoreAppService
{
    #region 仓储及管理器

    private readonly ITestsRepository _testsRepository;
    private readonly TestsManager _testsManager;
    private readonly ITestCategoriesStoreAppService _testsCategoriesStoreAppService;
    private readonly ITestCategoriesRepository _testsCategoriesRepository;
    private readonly IFilesRepository _filesRepository;
    private readonly ITestShowsRepository _testsShowsRepository;
    private readonly IFileServersAdminAppService _filesServersAdminAppService;
    private readonly IThirdPartyAppConfigsRepository _thirdPartyAppConfigsRepository;
    private readonly ITimbresRepository _timbresRepository;
    private readonly IEvaluateTestsRepository _evaluateTestsRepository;
    /// <summary>
    /// StoreTests rows pair a test id with a store id; a matching row is what lets the current
    /// store select, update or delete a test here.
    /// </summary>
    private readonly IStoreTestsRepository _storeTestsRepository;
    /// <summary>
    /// Resolves the caller and their store for a channel; a result with no Store makes every method
    /// throw before touching tests.
    /// </summary>
    private readonly IStoreUsersStoreAppService _storeUsersStoreAppService;
    private readonly StoreTestManager _storeTestManager;

    /// <summary>
    /// Dependencies are only stored; no lookups happen until a method is called.
    /// </summary>
    public TestsStoreAppService(ITestsRepository testsRepository, TestsManager testsManager, ITestCategoriesStoreAppService testCategoriesStoreAppService, ITestCategoriesRepository testsCategoriesRepository, IFilesRepository filesRepository, ITestShowsRepository testShowsRepository, IFileServersAdminAppService fileServersAdminAppService, IThirdPartyAppConfigsRepository thirdPartyAppConfigsRepository, ITimbresRepository timbresRepository, IEvaluateTestsRepository evaluateTestsRepository, IStoreTestsRepository storeTestsRepository, IStoreUsersStoreAppService storeUsersStoreAppService, StoreTestManager storeTestManager)
    {
        _testsRepository = testsRepository;
        _testsManager = testsManager;
        _testsCategoriesStoreAppService = testCategoriesStoreAppService;
        _testsCategoriesRepository = testsCategoriesRepository;
        _filesRepository = filesRepository;
        _testsShowsRepository = testShowsRepository;
        _filesServersAdminAppService = fileServersAdminAppService;
        _thirdPartyAppConfigsRepository = thirdPartyAppConfigsRepository;
        _timbresRepository = timbresRepository;
        _evaluateTestsRepository = evaluateTestsRepository;
        _storeTestsRepository = storeTestsRepository;
        _storeUsersStoreAppService = storeUsersStoreAppService;
        _storeTestManager = storeTestManager;
    }

    #endregion

    /// <summary>
    /// 获取
    /// </summary>
    public async Task<TestsDto> SelectAsync(Guid id, Guid channelId)
    {
        // The channel decides which store context applies, so the same user can own different
        // tests in different channels.
        StoreUsersCurrentDto storeUsersCurrent = await _storeUsersStoreAppService.GetCurrentUserAsync(channelId).ConfigureAwait(false);
        if (storeUsersCurrent.Store is null)
        {
            throw new DataNotExistsErrorException(nameof(Store));
        }
        Tests? model = await _testsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
        if (model == null)
        {
            throw new DataNotExistsErrorException("id");
        }
        // Tests of any other type are rejected even when they exist, so this service never exposes
        // non-System tests.
        if (model.Type != AIStudy.Enum.TestType.System)
        {
            throw new OnlyCanSelectSystemTestErrorException();
        }
        // Ownership check: both the test id and the current store id must match one link row,
        // otherwise the call fails even for an existing System test.
        StoreTests? storeTest = await _storeTestsRepository.FirstOrDefaultAsync(x => x.TestId == model.Id && x.StoreId == storeUsersCurrent.Store.Id).ConfigureAwait(false);
        if (storeTest is null)
        {
            throw new TestNotBelongTheStoreErrorException();
        }
        TestsDto dto = ObjectMapper.Map<Tests, TestsDto>(model);
        // Categories are looked up by test id alone. With no rows, dto.Categories is not
        // reassigned and keeps whatever the mapping gave it.
        var categories = await _testsCategoriesRepository.GetListAsync(x => x.TestId == id).ConfigureAwait(false);
        if (categories != null && categories.Any())
        {
            dto.Categories = new();
            // Only CategoryId is copied into each entry; no other category fields reach the DTO.
            categories.ForEach(x =>
            {
                dto.Categories.Add(new TestsDtoCategory()
                {
                    CategoryId = x.CategoryId,
                });
            });
        }
        return dto;
    }

    /// <summary>
    /// 创建
    /// </summary>
    public async Task<TestsCreateResponseDto> InsertAsync(TestsCreateDto input)
    {
        // Unlike the other methods there is no existing test to check, so only the store has to be
        // present.
        StoreUsersCurrentDto storeUsersCurrent = await _storeUsersStoreAppService.GetCurrentUserAsync(input.ChannelId).ConfigureAwait(false);
        if (storeUsersCurrent.Store is null)
        {
            throw new DataNotExistsErrorException(nameof(Store));
        }
        List<TestPromptsDto> prompts = new();
        if (input.Prompts != null && input.Prompts.Any())
        {
            // One audio-flagged prompt is enough to require a timbre with a non-empty Id;
            // otherwise the request fails before any synthesis or storage.
            var needAudio = input.Prompts.FirstOrDefault(x => x.IsAudio);
            if (needAudio != null && (input.Timbre == null || input.Timbre.Id == Guid.Empty))
            {
                throw new PromptTextToAudioThirdPartyAppConfigValueErrorException();
            }
            Baidu.Aip.Speech.Tts? client = null;
            var option = new Dictionary<string, object>();
            // The timbre lookup runs whenever Timbre is supplied, even if no prompt needs audio. A
            // Timbre with an empty Id and no audio prompts still throws when no timbre matches
            // that Id.
            if (input.Timbre != null)
            {
                var timbre = await _timbresRepository.FirstOrDefaultAsync(x => x.Id == input.Timbre.Id).ConfigureAwait(false);
                if (timbre == null)
                {
                    throw new DataNotExistsErrorException(nameof(input.Timbre.Id));
                }
                // The API and secret keys come from the third-party config the timbre points to,
                // so each timbre can use its own speech account.
                var appConfig = await _thirdPartyAppConfigsRepository.FirstOrDefaultAsync(x => x.Id == timbre.ThirdPartyAppConfigId).ConfigureAwait(false) ?? throw new DataNotExistsErrorException("ThirdPartyAppConfigId");
                client = new Baidu.Aip.Speech.Tts(appConfig.APIKey, appConfig.SecretKey);
                client.Timeout = 60000;
                // Negative speed or volume falls back to 5, while 0 and above pass through. For
                // example, SpeedOfSpeech -1 becomes 5 and Volume 0 stays 0. The voice code always
                // comes from the stored timbre, not from the input.
                option = new Dictionary<string, object>()
                {
                    { "spd", input.Timbre.SpeedOfSpeech >= 0 ? input.Timbre.SpeedOfSpeech : 5 },
                    { "vol", input.Timbre.Volume >= 0 ? input.Timbre.Volume : 5},
                    { "per", timbre.ThirdPartyTimbresCode},
                };
            }
            // Computed once per call, so every audio file from one request lands in the same
            // folder. The '/' in this custom format is the current culture's date separator, so
            // the folder shape follows the server culture.
            var datePath = DateTime.Now.ToString("yyyy/MM/dd");
            var fileExt = "mp3";

            foreach (var prompt in input.Prompts)
            {
                // A prompt without an Id is treated as new text. A prompt with an Id is treated as
                // a reference to an existing file record.
                if (prompt.Id == null || prompt.Id == Guid.Empty)
                {
                    string audio = string.Empty;
                    // Synthesis needs both the flag and a client. A nonzero ErrorCode or a null
                    // upload result only leaves Audio empty; the prompt is still kept and no error
                    // is raised.
                    if (prompt.IsAudio && client != null)
                    {
                        var result = client.Synthesis(prompt.Text, option);
                        if (result.ErrorCode == 0)
                        {
                            // A fresh GUID per file keeps uploads from overwriting each other
                            // inside the shared date folder.
                            var filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                            var uploadedFile = await _filesServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                            {
                                Data = result.Data,
                                FilePath = filePath
                            }).ConfigureAwait(false);
                            if (uploadedFile != null)
                            {
                                // The stored audio address is the server URL and file name joined
                                // as-is, with no separator added here.
                                audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                            }
                        }
                    }
                    prompts.Add(new TestPromptsDto
                    {
                        Text = prompt.Text,
                        Url = prompt.Url,
                        Audio = audio,
                        IsAudio = prompt.IsAudio
                    });
                }
                else
                {
                    // A referenced file that no longer exists is skipped silently, so the saved
                    // list can be shorter than the input.
                    var file = await _filesRepository.FirstOrDefaultAsync(x => x.Id == prompt.Id).ConfigureAwait(false);
                    if (file == null)
                    {
                        continue;
                    }
                    // Text falls back to the file title when the prompt text is null or empty.
                    // Audio and IsAudio are left at their defaults for file prompts.
                    prompts.Add(new TestPromptsDto
                    {
                        Text = string.IsNullOrEmpty(prompt.Text) ? file.Title : prompt.Text,
                        Url = file.Url,
                    });
                }
            }
        }
        // When Prompts is null or empty, an empty list is serialized. Type is fixed to System here
        // so the new test passes the System checks in the other methods.
        var model = await _testsManager.CreateAsync(input.ChannelId, input.Title, input.Code, input.SubTitle, input.Thumb, input.Synopsis, JsonHelper.SerializeObject(prompts)
            , input.CompleteType, input.QuestionShowType, input.ItemShowType, input.TestShowId, JsonHelper.SerializeObject(input.Config), input.Status, input.Level, AIStudy.Enum.TestType.System, input.Sort).ConfigureAwait(false);
        // The inserted entity is used below, so category and store links refer to the Id it
        // carries after insert.
        model = await _testsRepository.InsertAsync(model).ConfigureAwait(false);

        // Categories are written only when at least one id is given; an empty list creates no
        // category rows.
        if (input.CategoryIds.Any())
        {
            await _testsCategoriesStoreAppService.InsertAsync(new TestCategoriesCreateDto()
            {
                CategoryIds = input.CategoryIds,
                TestId = model.Id
            }).ConfigureAwait(false);
        }
        // The store link is created last. Without it the store's own Select, Update and Delete
        // would reject the new test with TestNotBelongTheStoreErrorException.
        StoreTests storeTest = await _storeTestManager.CreateAsync(model.Id, storeUsersCurrent.Store.Id).ConfigureAwait(false);
        storeTest = await _storeTestsRepository.InsertAsync(storeTest).ConfigureAwait(false);
        return ObjectMapper.Map<Tests, TestsCreateResponseDto>(model);
    }

    /// <summary>
    /// 更新
    /// </summary>
    public async Task<TestsUpdateResponseDto> UpdateAsync(Guid id, TestsUpdateDto input)
    {
        // Runs the same store, existence, System-type and ownership checks as SelectAsync before
        // any change.
        StoreUsersCurrentDto storeUsersCurrent = await _storeUsersStoreAppService.GetCurrentUserAsync(input.ChannelId).ConfigureAwait(false);
        if (storeUsersCurrent.Store is null)
        {
            throw new DataNotExistsErrorException(nameof(Store));
        }
        Tests? model = await _testsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
        if (model == null)
        {
            throw new DataNotExistsErrorException("id");
        }
        if (model.Type != AIStudy.Enum.TestType.System)
        {
            throw new OnlyCanSelectSystemTestErrorException();
        }
        StoreTests? storeTest = await _storeTestsRepository.FirstOrDefaultAsync(x => x.TestId == model.Id && x.StoreId == storeUsersCurrent.Store.Id).ConfigureAwait(false);
        if (storeTest is null)
        {
            throw new TestNotBelongTheStoreErrorException();
        }
        // The prompt list is rebuilt entirely from the input, so prompts left out of the request
        // are dropped. Every new-text audio prompt is synthesized and uploaded again on each
        // update.
        List<TestPromptsDto> prompts = new();
        if (input.Prompts != null && input.Prompts.Any())
        {
            var needAudio = input.Prompts.FirstOrDefault(x => x.IsAudio);
            // The timbre rule matches insert: any audio-flagged prompt needs a timbre with a
            // non-empty Id.
            if (needAudio != null && (input.Timbre == null || input.Timbre.Id == Guid.Empty))
            {
                throw new PromptTextToAudioThirdPartyAppConfigValueErrorException();
            }
            Baidu.Aip.Speech.Tts? client = null;
            var option = new Dictionary<string, object>();
            if (input.Timbre != null)
            {
                var timbre = await _timbresRepository.FirstOrDefaultAsync(x => x.Id == input.Timbre.Id).ConfigureAwait(false);
                if (timbre == null)
                {
                    throw new DataNotExistsErrorException(nameof(input.Timbre.Id));
                }

                var appConfig = await _thirdPartyAppConfigsRepository.FirstOrDefaultAsync(x => x.Id == timbre.ThirdPartyAppConfigId).ConfigureAwait(false) ?? throw new DataNotExistsErrorException("ThirdPartyAppConfigId");
                client = new Baidu.Aip.Speech.Tts(appConfig.APIKey, appConfig.SecretKey);
                client.Timeout = 60000;
                option = new Dictionary<string, object>()
                {
                    { "spd", input.Timbre.SpeedOfSpeech >= 0 ? input.Timbre.SpeedOfSpeech : 5 },
                    { "vol", input.Timbre.Volume >= 0 ? input.Timbre.Volume : 5},
                    { "per", timbre.ThirdPartyTimbresCode},
                };
            }
            var datePath = DateTime.Now.ToString("yyyy/MM/dd");
            var fileExt = "mp3";
            // Same per-prompt handling as in InsertAsync; the two loops must be changed together
            // to keep create and update results consistent.
            foreach (var prompt in input.Prompts)
            {
                if (prompt.Id == null || prompt.Id == Guid.Empty)
                {
                    string audio = string.Empty;
                    if (prompt.IsAudio && client != null)
                    {
                        var result = client.Synthesis(prompt.Text, option);
                        if (result.ErrorCode == 0)
                        {
                            var filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                            var uploadedFile = await _filesServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                            {
                                Data = result.Data,
                                FilePath = filePath
                            }).ConfigureAwait(false);
                            if (uploadedFile != null)
                            {
                                audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                            }
                        }
                    }
                    prompts.Add(new TestPromptsDto
                    {
                        Text = prompt.Text,
                        Url = prompt.Url,
                        Audio = audio,
                        IsAudio = prompt.IsAudio
                    });
                }
                else
                {
                    var file = await _filesRepository.FirstOrDefaultAsync(x => x.Id == prompt.Id).ConfigureAwait(false);
                    if (file == null)
                    {
                        continue;
                    }
                    prompts.Add(new TestPromptsDto
                    {
                        Text = string.IsNullOrEmpty(prompt.Text) ? file.Title : prompt.Text,
                        Url = file.Url,
                    });
                }
            }
        }
        // Type is not passed to the manager here, so an update cannot move a test out of System
        // type through this call.
        model = await _testsManager.UpdateAsync(model, input.Title, input.Code, input.SubTitle, input.Thumb, input.Synopsis, JsonHelper.SerializeObject(prompts)
            , input.CompleteType, input.QuestionShowType, input.ItemShowType, input.TestShowId, JsonHelper.SerializeObject(input.Config), input.Status, input.Level, input.Sort).ConfigureAwait(false);
        model = await _testsRepository.UpdateAsync(model).ConfigureAwait(false);
        // Unlike insert, the category update is called every time, including with an empty
        // CategoryIds list.
        await _testsCategoriesStoreAppService.UpdateAsync(new TestCategoriesCreateDto()
        {
            CategoryIds = input.CategoryIds,
            TestId = model.Id
        }).ConfigureAwait(false);
        return ObjectMapper.Map<Tests, TestsUpdateResponseDto>(model);
    }

    /// <summary>
    /// Deletion uses the same store and ownership checks, so a store can only remove System tests
    /// linked to it.
    /// </summary>
    public async Task DeleteAsync(Guid id, Guid channelId)
    {
        StoreUsersCurrentDto storeUsersCurrent = await _storeUsersStoreAppService.GetCurrentUserAsync(channelId).ConfigureAwait(false);
        if (storeUsersCurrent.Store is null)
        {
            throw new DataNotExistsErrorException(nameof(Store));
        }
        Tests? model = await _testsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
        if (model == null)
        {
            throw new DataNotExistsErrorException("id");
        }
        if (model.Type != AIStudy.Enum.TestType.System)
        {
            throw new OnlyCanSelectSystemTestErrorException();
        }
        StoreTests? storeTest = await _storeTestsRepository.FirstOrDefaultAsync(x => x.TestId == model.Id && x.StoreId == storeUsersCurrent.Store.Id).ConfigureAwait(false);
        if (storeTest is null)
        {
            throw new TestNotBelongTheStoreErrorException();
        }
        // Only the test and its evaluate-test rows are removed by this method; the StoreTests link
        // and category rows are not touched here.
        await _testsRepository.DeleteAsync(x => x.Id == model.Id).ConfigureAwait(false);
        // Filters on the id argument, which equals model.Id at this point because the test was
        // found by that id.
        await _evaluateTestsRepository.DeleteAsync(x => x.TestId == id).ConfigureAwait(false);
    }
}
