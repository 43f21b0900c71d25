/*
 * Admin operations for questions that belong to system-type tests: reading one, creating,
 * updating, deleting, paging and listing them. Every operation first loads the owning test and
 * refuses with OnlyCanSelectSystemTestErrorException unless its type is TestType.System. Create
 * and update share one pipeline. An optional timbre is resolved to a third-party app config that
 * builds a text-to-speech client. Each prompt and success prompt is then kept as free text or
 * resolved against the files repository, and prompts flagged for audio are synthesized to MP3 and
 * uploaded under a date folder. The resulting lists are serialized to JSON and passed to
 * QuestionsManager before the repository saves the entity.
 */
using Baidu.Aip.Speech;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.Helper;
using QuaviNia.TaldeTia.AICharacter.Character;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Dtos;
using QuaviNia.TaldeTia.FileSystem.File;
using QuaviNia.TaldeTia.Site.Common;
using QuaviNia.TaldeTia.Site.File;
using QuaviNia.TaldeTia.Site.File.Admin.Dtos;
using Files = QuaviNia.TaldeTia.FileSystem.File.Files;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// ObjectMapper is not declared here and comes through the AIStudyAppService base chain; it
    /// turns Questions entities into the response DTO each method returns.
    /// </summary>
    public class QuestionsAdminAppService : AIStudyAppService, IQuestionsAdminAppService
    {
        /// <summary>
        /// Loads single questions for the by-id operations and supplies the queryable source for
        /// paging and listing.
        /// </summary>
        private readonly IQuestionsRepository _questionsRepository;
        /// <summary>
        /// Builds new Questions entities and applies updates from fields that are already
        /// serialized to JSON; the repository persists its result afterwards.
        /// </summary>
        private readonly QuestionsManager _questionsManager;
        /// <summary>
        /// Resolves prompt Ids to stored files, whose Title and Url fill in file-backed prompts.
        /// </summary>
        private readonly IFilesRepository _filesRepository;
        /// <summary>
        /// Uploads synthesized audio bytes and returns the server URL and file name that together
        /// become a prompt's Audio value.
        /// </summary>
        private readonly IFileServersAdminAppService _fileServersAdminAppService;
        /// <summary>
        /// Holds the API key and secret key used to construct the text-to-speech client for a
        /// timbre.
        /// </summary>
        private readonly IThirdPartyAppConfigsRepository _thirdPartyAppConfigsRepository;
        /// <summary>
        /// Maps a requested timbre Id to its voice code and to the Id of its third-party config.
        /// </summary>
        private readonly ITimbresRepository _timbresRepository;
        /// <summary>
        /// Loads the owning test so every method can enforce the system-test rule before touching
        /// questions.
        /// </summary>
        private readonly ITestsRepository _testsRepository;
        /// <summary>
        /// Only stores the injected dependencies; no argument is checked, so a null one shows up
        /// only when a method reaches it.
        /// </summary>
        public QuestionsAdminAppService(
            IQuestionsRepository questionsRepository,
            QuestionsManager questionsManager,
            IFilesRepository filesRepository,
            IFileServersAdminAppService fileServersAdminAppService,
            IThirdPartyAppConfigsRepository thirdPartyAppConfigsRepository,
            ITimbresRepository timbresRepository,
            ITestsRepository  testsRepository)
        {

            _questionsRepository = questionsRepository;
            _questionsManager = questionsManager;
            _filesRepository = filesRepository;
            _fileServersAdminAppService = fileServersAdminAppService;
            _thirdPartyAppConfigsRepository = thirdPartyAppConfigsRepository;
            _timbresRepository = timbresRepository;
            _testsRepository = testsRepository;
        }
        /// <summary>
        /// The question is looked up before its test, so an unknown Id fails first, and a question
        /// whose test row is gone fails on the second check.
        /// </summary>
        public async Task<QuestionsDto> SelectAsync(Guid id)
        {
            Questions model = await _questionsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model is null)
            {
                // nameof(id) passes the literal text "id" to the exception, not the Guid value.
                throw new DataNotExistsErrorException(nameof(id));
            }
            //检查测试是否存在
            var test = await _testsRepository.FirstOrDefaultAsync(x=>x.Id == model.TestId).ConfigureAwait(false);
            if (test is null)
            {
                // Unlike the check above, this passes the test's Id value itself, turned to a
                // string.
                throw new Site.Exceptions.DataNotExistsErrorException(model.TestId.ToString());
            }
            //检查测试类型是否是系统测试
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }
            // Mapping runs only after both checks pass, so a question of a non-system test is
            // never returned here.
            QuestionsDto dto =  ObjectMapper.Map<Questions, QuestionsDto>(model);
            return dto;
        }
        /// <summary>
        /// Steps run in a fixed order: test checks, optional speech client set-up, prompts, success
        /// prompts, then one CreateAsync and one InsertAsync. An exception in any earlier step
        /// means nothing is saved. Nothing in this method removes audio that was already uploaded
        /// before the exception.
        /// </summary>
        public  async Task<QuestionsCreateResponseDto> InsertAsync(QuestionsCreateDto input)
        {
            //检查测试是否存在
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == input.TestId).ConfigureAwait(false);
            if (test is null)
            {
                throw new Site.Exceptions.DataNotExistsErrorException(input.TestId.ToString());
            }
            //检查测试类型是否是系统测试
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }
            // Holds the processed prompts in input order, minus any whose file Id matches no
            // stored file.
            List<QuestionPromptsDto> prompts = new List<QuestionPromptsDto>();
            // client stays null when no timbre is given, which switches off every synthesis branch
            // below; option then stays an empty dictionary.
            Tts client = null;
            var option = new Dictionary<string, object>();
            // A non-null Timbre must reference an existing timbre row, and that row's config must
            // exist, or the call fails before any prompt is handled.
            if (input.Timbre is not null)
            {
                //检查音色是否存在
                var timbre = await _timbresRepository.FirstOrDefaultAsync(x => x.Id == input.Timbre.Id).ConfigureAwait(false);
                if (timbre is null)
                    throw new Site.Exceptions.DataNotExistsErrorException(nameof(input.Timbre.Id));
                //检查第三方配置是否存在
                var appConfig = await _thirdPartyAppConfigsRepository.FirstOrDefaultAsync(x => x.Id == timbre.ThirdPartyAppConfigId).ConfigureAwait(false);
                if (appConfig is null)
                    throw new Site.Exceptions.DataNotExistsErrorException(nameof(input.Timbre.ThirdPartyAppConfigId));
                // Keys come from the stored config, not from the input. The option dictionary
                // built next replaces only negative speed or volume with 5: SpeedOfSpeech -1 sends
                // spd 5, 7 sends 7, and larger values pass through as given. per carries the
                // timbre's ThirdPartyTimbresCode.
                client = new Tts(appConfig.APIKey, appConfig.SecretKey);
                client.Timeout = 60000;  // 修改超时时间

                // 发音人选择, 基础音库：0为度小美，1为度小宇，3为度逍遥，4为度丫丫，
                // 精品音库：5为度小娇，103为度米朵，106为度博文，110为度小童，111为度小萌，默认为度小美 
                // per 发音人，选择度小美0，度小宇1，度逍遥3，度丫丫4，精品音库度小娇5，度米朵103，度博文106，度小童110，度小萌111，度逍遥腔123，度丫丫腔124
                // spd 语速，取值0-15，默认为5中语速
                // vol 音量，取值0-9，默认为5中音量
                option = new Dictionary<string, object>()
                {
                    { "spd", input.Timbre.SpeedOfSpeech >= 0 ? input.Timbre.SpeedOfSpeech : 5 },
                    { "vol", input.Timbre.Volume >= 0 ?  input.Timbre.Volume : 5 },
                    { "per", timbre.ThirdPartyTimbresCode }
                };
            }
            // Computed once per call, so every clip uploaded during one request lands in the same
            // day folder; with fileExt it forms paths like Audios/{date}/{new Guid}.mp3, and the
            // Guid keeps names distinct inside the folder.
            string datePath = DateTime.Now.ToString("yyyy/MM/dd");
            string fileExt = "mp3";
            if (input.Prompts is not null && input.Prompts.Any())
            {
                // If any prompt asks for audio while the timbre is absent, the whole insert is
                // rejected before anything is synthesized.
                var needAudio = input.Prompts.FirstOrDefault(x => x.IsAudio);
                // Timbre counts as absent when it is null or its Id is Guid.Empty. For example,
                // two prompts with one marked IsAudio and Timbre null throw
                // PromptTextToAudioThirdPartyAppConfigValueErrorException.
                if (needAudio is not null && (input.Timbre is null || input.Timbre.Id == Guid.Empty))
                {
                    throw new PromptTextToAudioThirdPartyAppConfigValueErrorException();
                }
                //处理题目描述内容
                foreach (var prompt in input.Prompts)
                {
                    // A null or empty Id marks a free-text prompt: its own Text and Url are stored
                    // and no file is looked up.
                    if (prompt.Id is null || prompt.Id == Guid.Empty)
                    {
                        string audio = string.Empty;
                        if (prompt.IsAudio && client is not null)
                        {
                            // Synthesis is a blocking call made once per flagged prompt inside the
                            // loop; a nonzero ErrorCode leaves Audio empty and raises nothing.
                            var result = client.Synthesis(prompt.Text, option);
                            if (result.ErrorCode == 0)
                            {
                                // Each clip gets a fresh Guid name under the day folder.
                                string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                                UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                                {
                                    Data = result.Data,
                                    FilePath = filePath
                                }).ConfigureAwait(false);
                                // A null upload response also leaves Audio empty.
                                if (uploadedFile is not null)
                                {
                                    // The two parts are joined as they are, with no separator
                                    // added, so any slash between server URL and file name must
                                    // already be part of one of them.
                                    audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                                }
                            }
                        }
                        //没有文件需要独创表记录
                        prompts.Add(new QuestionPromptsDto()
                        {
                            Text = prompt.Text,
                            Url = prompt.Url,
                            Audio = audio,
                            IsAudio = prompt.IsAudio
                        });
                        // Skips the file lookup below, which applies only to prompts with an Id.
                        continue;
                    }

                    // Any other Id must name a stored file.
                    Files file = await _filesRepository.FirstOrDefaultAsync(x => x.Id == prompt.Id).ConfigureAwait(false);
                    if (file is null)
                    {
                        // An unknown file Id drops the prompt without error; for example, three
                        // prompts whose second Id matches no file leave only two in the list.
                        continue;
                    }
                    // fileAudio is only set by a successful synthesis and upload; for file-backed
                    // prompts an empty Text skips synthesis even when IsAudio is set.
                    string fileAudio = string.Empty;
                    //在做文本转语音
                    if (prompt.IsAudio && !string.IsNullOrEmpty(prompt.Text) && client is not null)
                    {
                        var result = client.Synthesis(prompt.Text, option);
                        if (result.ErrorCode == 0)
                        {
                            string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                            UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                            {
                                Data = result.Data,
                                FilePath = filePath
                            }).ConfigureAwait(false);
                            if (uploadedFile is not null)
                            {
                                fileAudio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                            }
                        }
                    }
                    // An empty text falls back to the file's title, and the URL always comes from
                    // the file, not from the input.
                    prompts.Add(new QuestionPromptsDto()
                    {
                        Text = string.IsNullOrEmpty(prompt.Text) ? file.Title : prompt.Text,
                        Url = file.Url,
                        Audio = fileAudio,
                        IsAudio = prompt.IsAudio
                    });
                }
            }
            //处理完成描述
            List<QuestionSuccessPromptsDto> successPromptsDtos = new List<QuestionSuccessPromptsDto>();
            // Success prompts follow the same rules as the prompts above, including the up-front
            // rejection when audio is requested without a timbre.
            if (input.SuccessPrompts is not null && input.SuccessPrompts.Any())
            {
                var needAudio = input.SuccessPrompts.FirstOrDefault(x => x.IsAudio);
                if (needAudio is not null && (input.Timbre is null || input.Timbre.Id == Guid.Empty))
                {
                    throw new PromptTextToAudioThirdPartyAppConfigValueErrorException();
                }
                foreach (var prompt in input.SuccessPrompts)
                {
                    // Reset for each success prompt, because both branches below write to this one
                    // variable.
                    string audio = string.Empty;
                    if (prompt.Id is null || prompt.Id == Guid.Empty)
                    {
                        //在做文本转语音
                        if (prompt.IsAudio && client is not null)
                        {
                            var result = client.Synthesis(prompt.Text, option);
                            if (result.ErrorCode == 0)
                            {
                                string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                                UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                                {
                                    Data = result.Data,
                                    FilePath = filePath
                                }).ConfigureAwait(false);
                                if (uploadedFile is not null)
                                {
                                    audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                                }
                            }
                        }
                        //没有文件需要独创表记录
                        successPromptsDtos.Add(new QuestionSuccessPromptsDto()
                        {
                            Text = prompt.Text,
                            Url = prompt.Url,
                            Audio = audio,
                            IsAudio = prompt.IsAudio
                        });
                        continue;
                    }

                    // As with prompts, an unknown file Id drops this entry, and the stored Url
                    // always comes from the file.
                    Files file = await _filesRepository.FirstOrDefaultAsync(x => x.Id == prompt.Id).ConfigureAwait(false);
                    if (file is null)
                    {
                        continue;
                    }
                    //在做文本转语音
                    if (prompt.IsAudio && !string.IsNullOrEmpty(prompt.Text) && client is not null)
                    {

                        var result = client.Synthesis(prompt.Text, option);
                        if (result.ErrorCode == 0)
                        {
                            string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                            UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                            {
                                Data = result.Data,
                                FilePath = filePath
                            }).ConfigureAwait(false);
                            if (uploadedFile is not null)
                            {
                                audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                            }
                        }
                    }
                    // An empty Text is replaced by the file's Title.
                    successPromptsDtos.Add(new QuestionSuccessPromptsDto()
                    {
                        Text = string.IsNullOrEmpty(prompt.Text) ? file.Title : prompt.Text,
                        Url = file.Url,
                        Audio = audio,
                        IsAudio = prompt.IsAudio
                    });
                }
            }
            //保存数据
            Questions model = await _questionsManager.CreateAsync(input.TestId, input.Title, JsonHelper.SerializeObject(prompts), JsonHelper.SerializeObject(successPromptsDtos), JsonHelper.SerializeObject(input.Answer), input.ShowTime, JsonHelper.SerializeObject(input.ShowTestItems), input.Status, input.Sort).ConfigureAwait(false);
            // CreateAsync received prompts, success prompts, Answer and ShowTestItems as JSON
            // strings from JsonHelper; InsertAsync stores the entity, and the response maps the
            // entity it returns.
            model = await _questionsRepository.InsertAsync(model).ConfigureAwait(false);
            return ObjectMapper.Map<Questions, QuestionsCreateResponseDto>(model);
        }
        /// <summary>
        /// The test is taken from the stored question, and no test Id is passed to the manager's
        /// UpdateAsync, so the question stays under its test. The prompt lists passed on are built
        /// only from input, with no reuse of stored values, so each flagged prompt is synthesized
        /// and uploaded again on every update.
        /// </summary>
        public  async Task<QuestionsUpdateResponseDto> UpdateAsync(Guid id, QuestionsUpdateDto input)
        {
            Questions model = await _questionsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model is null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }
            //检查测试是否存在
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == model.TestId).ConfigureAwait(false);
            if (test is null)
            {
                throw new Site.Exceptions.DataNotExistsErrorException(model.TestId.ToString());
            }
            //检查测试类型是否是系统测试
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }
            // There is no up-front rejection for audio without a timbre here: with client null,
            // flagged prompts are saved with an empty Audio.
            Tts client = null;
            var option = new Dictionary<string, object>();
            if (input.Timbre is not null)
            {
                //检查音色是否存在
                var timbre = await _timbresRepository.FirstOrDefaultAsync(x => x.Id == input.Timbre.Id).ConfigureAwait(false);
                if (timbre is null)
                    throw new DataNotExistsErrorException(nameof(input.Timbre.Id));
                //检查第三方配置是否存在
                var appConfig = await _thirdPartyAppConfigsRepository.FirstOrDefaultAsync(x => x.Id == timbre.ThirdPartyAppConfigId).ConfigureAwait(false);
                if (appConfig is null)
                    throw new DataNotExistsErrorException(nameof(input.Timbre.ThirdPartyAppConfigId));
                // Same set-up as in InsertAsync: only negative speed or volume falls back to 5,
                // and per comes from the stored timbre.
                client = new Tts(appConfig.APIKey, appConfig.SecretKey);
                client.Timeout = 60000;  // 修改超时时间

                // 发音人选择, 基础音库：0为度小美，1为度小宇，3为度逍遥，4为度丫丫，
                // 精品音库：5为度小娇，103为度米朵，106为度博文，110为度小童，111为度小萌，默认为度小美 
                // per 发音人，选择度小美0，度小宇1，度逍遥3，度丫丫4，精品音库度小娇5，度米朵103，度博文106，度小童110，度小萌111，度逍遥腔123，度丫丫腔124
                // spd 语速，取值0-15，默认为5中语速
                // vol 音量，取值0-9，默认为5中音量
                option = new Dictionary<string, object>()
                {
                    { "spd", input.Timbre.SpeedOfSpeech >= 0 ? input.Timbre.SpeedOfSpeech : 5 },
                    { "vol", input.Timbre.Volume >= 0 ?  input.Timbre.Volume : 5 },
                    { "per", timbre.ThirdPartyTimbresCode }
                };
            }
            // Every update uses the current day folder and new file names, even for prompts whose
            // text is unchanged.
            string datePath = DateTime.Now.ToString("yyyy/MM/dd");
            string fileExt = "mp3";
            //处理题目描述内容
            List<QuestionPromptsDto> prompts = new List<QuestionPromptsDto>();
            if (input.Prompts is not null && input.Prompts.Any())
            {
                foreach (var prompt in input.Prompts)
                {
                    // Declared per prompt, so one prompt's clip never carries over to the next.
                    string audio = string.Empty;
                    // Free-text prompts here also need non-empty Text before synthesis is tried.
                    if (prompt.Id is null || prompt.Id == Guid.Empty)
                    {
                        //在做文本转语音
                        if (prompt.IsAudio && !string.IsNullOrEmpty(prompt.Text) && client is not null)
                        {

                            var result = client.Synthesis(prompt.Text, option);
                            if (result.ErrorCode == 0)
                            {
                                string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                                UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                                {
                                    Data = result.Data,
                                    FilePath = filePath
                                }).ConfigureAwait(false);
                                if (uploadedFile is not null)
                                {
                                    audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                                }
                            }
                        }
                        //没有文件需要独创表记录
                        prompts.Add(new QuestionPromptsDto()
                        {
                            Text = prompt.Text,
                            Url = prompt.Url,
                            Audio = audio,
                            IsAudio = prompt.IsAudio
                        });
                        continue;
                    }

                    Files file = await _filesRepository.FirstOrDefaultAsync(x => x.Id == prompt.Id).ConfigureAwait(false);
                    if (file is null)
                    {
                        // An unknown file Id drops the prompt, as in InsertAsync.
                        continue;
                    }
                    //在做文本转语音
                    if (prompt.IsAudio && !string.IsNullOrEmpty(prompt.Text) && client is not null)
                    {

                        var result = client.Synthesis(prompt.Text, option);
                        if (result.ErrorCode == 0)
                        {
                            string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                            UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                            {
                                Data = result.Data,
                                FilePath = filePath
                            }).ConfigureAwait(false);
                            if (uploadedFile is not null)
                            {
                                audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                            }
                        }
                    }
                    // File-backed prompts store the file's Url and fall back to its Title for
                    // empty Text.
                    prompts.Add(new QuestionPromptsDto()
                    {
                        Text = string.IsNullOrEmpty(prompt.Text) ? file.Title : prompt.Text,
                        Url = file.Url,
                        Audio = audio,
                        IsAudio = prompt.IsAudio
                    });
                }
            }
            //处理完成描述
            List<QuestionSuccessPromptsDto> successPromptsDtos = new List<QuestionSuccessPromptsDto>();
            // Success prompts use the same branches and per-entry audio reset as the prompts
            // above.
            if (input.SuccessPrompts is not null && input.SuccessPrompts.Any())
            {
                foreach (var prompt in input.SuccessPrompts)
                {
                    string audio = string.Empty;
                    if (prompt.Id is null || prompt.Id == Guid.Empty)
                    {
                        //在做文本转语音
                        if (prompt.IsAudio && !string.IsNullOrEmpty(prompt.Text) && client is not null)
                        {

                            var result = client.Synthesis(prompt.Text, option);
                            if (result.ErrorCode == 0)
                            {
                                string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                                UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                                {
                                    Data = result.Data,
                                    FilePath = filePath
                                }).ConfigureAwait(false);
                                if (uploadedFile is not null)
                                {
                                    audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                                }
                            }
                        }
                        //没有文件需要独创表记录
                        successPromptsDtos.Add(new QuestionSuccessPromptsDto()
                        {
                            Text = prompt.Text,
                            Url = prompt.Url,
                            Audio = audio,
                            IsAudio = prompt.IsAudio
                        });
                        continue;
                    }

                    Files file = await _filesRepository.FirstOrDefaultAsync(x => x.Id == prompt.Id).ConfigureAwait(false);
                    if (file is null)
                    {
                        continue;
                    }
                    //在做文本转语音
                    if (prompt.IsAudio && !string.IsNullOrEmpty(prompt.Text) && client is not null)
                    {

                        var result = client.Synthesis(prompt.Text, option);
                        if (result.ErrorCode == 0)
                        {
                            string filePath = $"Audios/{datePath}/{Guid.NewGuid()}.{fileExt}";
                            UploadFileResponse uploadedFile = await _fileServersAdminAppService.UploadFileByte(new UploadFileByteRequest()
                            {
                                Data = result.Data,
                                FilePath = filePath
                            }).ConfigureAwait(false);
                            if (uploadedFile is not null)
                            {
                                audio = uploadedFile.FileServerUrl + uploadedFile.FileName;
                            }
                        }
                    }
                    successPromptsDtos.Add(new QuestionSuccessPromptsDto()
                    {
                        Text = string.IsNullOrEmpty(prompt.Text) ? file.Title : prompt.Text,
                        Url = file.Url,
                        Audio = audio,
                        IsAudio = prompt.IsAudio
                    });
                }
            }
            //保存数据
            model = await _questionsManager.UpdateAsync(model, input.Title, JsonHelper.SerializeObject(prompts), JsonHelper.SerializeObject(successPromptsDtos), JsonHelper.SerializeObject(input.Answer), input.ShowTime, JsonHelper.SerializeObject(input.ShowTestItems), input.Status, input.Sort).ConfigureAwait(false);
            // The manager applies the new values to the loaded entity, then the repository writes
            // it; the response maps what the repository returns.
            model = await _questionsRepository.UpdateAsync(model).ConfigureAwait(false);
            return ObjectMapper.Map<Questions, QuestionsUpdateResponseDto>(model);
        }
        /// <summary>
        /// Both lookups run first, so an unknown question or absent test throws before anything is
        /// deleted, and questions of non-system tests cannot be deleted here.
        /// </summary>
        public async Task DeleteAsync(Guid id)
        {
            Questions model = await _questionsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
            if (model is null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }
            //检查测试是否存在
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == model.TestId).ConfigureAwait(false);
            if (test is null)
            {
                throw new Site.Exceptions.DataNotExistsErrorException(model.TestId.ToString());
            }
            //检查测试类型是否是系统测试
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }
            // Deletes by predicate on the Id of the question loaded above.
            await _questionsRepository.DeleteAsync(x => x.Id == model.Id).ConfigureAwait(false);
        }
        /// <summary>
        /// Lists one page of one system test's questions. It filters on TestId, optional Status and
        /// a Keyword matched against Title after trimming.
        /// </summary>
        public virtual async Task<PagedResultDto<QuestionsPageResponseDto>> GetPageAsync(QuestionsPageRequestDto input)
        {
            //检查测试是否存在
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == input.TestId).ConfigureAwait(false);
            if (test is null)
            {
                throw new Site.Exceptions.DataNotExistsErrorException(input.TestId.ToString());
            }
            //检查测试类型是否是系统测试
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }
            PagedResultDto<QuestionsPageResponseDto> pagedResultDto = new PagedResultDto<QuestionsPageResponseDto>();
            // Page size and skip count from input are copied into ABP's request type so PageBy can
            // apply them.
            PagedAndSortedResultRequestDto pageRequest = new PagedAndSortedResultRequestDto();
            pageRequest.MaxResultCount = input.PageSize;
            pageRequest.SkipCount = input.GetSkipCount();
            var questions = await _questionsRepository.GetQueryableAsync().ConfigureAwait(false);
            questions = questions.Where(x => x.TestId == input.TestId);
            // WhereIf adds a predicate only when its condition holds, so a null Status or an empty
            // Keyword leaves that filter out.
            questions = questions.WhereIf(input.Status is not null, x => x.Status == input.Status)
            .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Title.Contains(input.Keyword.Trim()));
            // The count runs on the filtered query before ordering and paging, so it is the number
            // of all matches, not of the page. The page is sorted by Sort descending, then newest
            // CreationTime first: questions with Sort 3, 1, 3 come out as the two Sort 3 ones,
            // newest first, then Sort 1.
            long totalCount = questions.Count();
            //执行查询
            List<Questions> questionsList = questions.OrderByDescending(x => x.Sort).ThenByDescending(x => x.CreationTime).PageBy(pageRequest).ToList();
            List<QuestionsPageResponseDto> responseDtos = ObjectMapper.Map<List<Questions>, List<QuestionsPageResponseDto>>(questionsList);
            // The full match count and the mapped page together form the result.
            pagedResultDto = new PagedResultDto<QuestionsPageResponseDto>(totalCount, responseDtos);
            return pagedResultDto;
        }
        /// <summary>
        /// Returns every question of a system test, unpaged, with no status or keyword filter and
        /// no ordering applied here; a test with no questions gives an empty list.
        /// </summary>
        public virtual async Task<List<QuestionsListDto>> GetTestQuestionsList(Guid testId)
        {
            //检查测试是否存在
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == testId).ConfigureAwait(false);
            if (test is null)
            {
                throw new Site.Exceptions.DataNotExistsErrorException(testId.ToString());
            }
            //检查测试类型是否是系统测试
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }
            List<Questions> questionsList = await _questionsRepository.GetListAsync(x=>x.TestId == testId).ConfigureAwait(false);
            return ObjectMapper.Map<List<Questions>, List<QuestionsListDto>>(questionsList);
        }
    }
}
