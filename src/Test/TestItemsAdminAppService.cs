/*
 * Manages the question items of system-type tests: look up one, add, edit, remove, and list a
 * page. Each operation loads the owning test first and throws unless that test exists and its type
 * is System, so items of other tests are never read or changed here. Add and edit turn the image,
 * video and audio references into URLs through the files repository. They then pass those URLs and
 * the JSON-serialized config to the items manager and save the entity it returns through the items
 * repository. Results are mapped to DTOs with the inherited ObjectMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.FileSystem.File;
using QuaviNia.TaldeTia.Helper;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using Volo.Abp.Application.Dtos;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// 答题_题目管理应用
    /// </summary>
    public class TestItemsAdminAppService : AIStudyAppService, ITestItemsAdminAppService
    {
        /// <summary>
        /// Source of question item entities for single lookups, inserts, updates, deletes and the
        /// paging query.
        /// </summary>
        private readonly ITestItemsRepository _testItemsRepository;

        /// <summary>
        /// Builds new items and applies edited fields; this service saves whatever entity it
        /// returns.
        /// </summary>
        private readonly TestItemsManager _testItemsManager;

        /// <summary>
        /// Used here only to look up a media file by id and read its stored URL.
        /// </summary>
        private readonly IFilesRepository _filesRepository;
        /// <summary>
        /// Queried on every call to confirm that the owning test exists and is of system type.
        /// </summary>
        private readonly ITestsRepository _testsRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TestItemsAdminAppService(
            ITestItemsRepository testItemsRepository,
            TestItemsManager testItemsManager,
            IFilesRepository filesRepository,
            ITestsRepository testsRepository
            )
        {
            _testItemsRepository = testItemsRepository;
            _testItemsManager = testItemsManager;
            _filesRepository = filesRepository;
            _testsRepository = testsRepository;
        }

        /// <summary>
        /// Abp规范说明:所有添加的方法必须是Async异步的,所有修改、删除、添加方法参考如下:
        /// ① Update:先获取后更新,更新前必须读取出来判断各项数据是否存在,
        /// ② Delete:先获取后删除,删除前必须读取出来判断各项数据是否存在
        /// ③ Insert:虽然可以直接Insert添加,但添加前必须先判断重要的各项数据,避免重复添加
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<TestItemsDto> SelectAsync(Guid id)
        {
            // The item is loaded first because its TestId decides which test is checked; a missing
            // item throws with the text "id", not the id value.
            var model = await _testItemsRepository.FirstOrDefaultAsync(x => x.Id == id);
            if (model == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }

            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == model.TestId);
            if (test == null)
            {
                throw new DataNotExistsErrorException(model.TestId.ToString());
            }
            // An existing item is still refused when its test has any type other than System.
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }


            var dto = ObjectMapper.Map<TestItems, TestItemsDto>(model);

            return dto;
        }

        /// <summary>
        /// 添加信息
        /// </summary>
        /// <returns></returns>
        public async Task<TestItemsCreateResponseDto> InsertAsync(TestItemsCreateDto input)
        {
            // The test is checked before any file lookup, so a bad or non-system test id fails
            // without querying files.
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == input.TestId);
            if (test == null)
            {
                throw new DataNotExistsErrorException(input.TestId.ToString());
            }
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }


            // An empty string means no image. It is also the result when a file id is given but no
            // file matches it.
            string imageUrl = string.Empty;
            if (input.Image != null)
            {
                // A non-empty file id wins over a URL. For example, with an Id and Url "a.png",
                // the URL comes from the file record and "a.png" is ignored. If that file is
                // missing, the result stays empty and does not fall back to the given Url.
                if (input.Image.Id != null && input.Image.Id != Guid.Empty)
                {
                    var image = await _filesRepository.FirstOrDefaultAsync(x => x.Id == input.Image.Id);
                    if (image != null)
                    {
                        imageUrl = image.Url;
                    }
                }
                else if(!string.IsNullOrEmpty(input.Image.Url))
                {
                    imageUrl = input.Image.Url;
                }
            }

            // Resolved the same way as the image: a file id first, then the given URL, else empty.
            string videoUrl = string.Empty;
            if (input.Video != null)
            {
                if (input.Video.Id != null && input.Video.Id != Guid.Empty)
                {
                    var video = await _filesRepository.FirstOrDefaultAsync(x => x.Id == input.Video.Id);
                    if (video != null)
                    {
                        videoUrl = video.Url;
                    }
                }
                else if (!string.IsNullOrEmpty(input.Video.Url))
                {
                    videoUrl = input.Video.Url;
                }
            }

            // Resolved the same way as the image: a file id first, then the given URL, else empty.
            string audioUrl = string.Empty;
            if (input.Audio != null)
            {
                if (input.Audio.Id != null && input.Audio.Id != Guid.Empty)
                {
                    var audio = await _filesRepository.FirstOrDefaultAsync(x => x.Id == input.Audio.Id);
                    if (audio != null)
                    {
                        audioUrl = audio.Url;
                    }
                }
                else if (!string.IsNullOrEmpty(input.Audio.Url))
                {
                    audioUrl = input.Audio.Url;
                }
            }

            // Config is stored as JSON text. The manager only builds the entity, and the next line
            // inserts it.
            var model = await _testItemsManager.CreateAsync(
                input.TestId, input.Title, 
                imageUrl, videoUrl, audioUrl, 
                input.Status, 
                JsonHelper.SerializeObject(input.Config), 
                input.Sort
            );
            // The entity returned by the insert is the one mapped into the response.
            model = await _testItemsRepository.InsertAsync(model);

            return ObjectMapper.Map<TestItems, TestItemsCreateResponseDto>(model);
        }

        /// <summary>
        /// 更新信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<TestItemsUpdateResponseDto> UpdateAsync(Guid id, TestItemsUpdateDto input)
        {
            // The owning test comes from the stored item's TestId, and no test id is passed to the
            // manager, so an update cannot move an item to another test.
            var model = await _testItemsRepository.FirstOrDefaultAsync(x => x.Id == id);
            if (model == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }

            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == model.TestId);
            if (test == null)
            {
                throw new DataNotExistsErrorException(model.TestId.ToString());
            }
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }



            // Media is resolved again from the input alone. When Image is null, an empty string
            // reaches the manager instead of the item's current URL.
            string imageUrl = string.Empty;
            if (input.Image != null)
            {
                if (input.Image.Id != null && input.Image.Id != Guid.Empty)
                {
                    var image = await _filesRepository.FirstOrDefaultAsync(x => x.Id == input.Image.Id);
                    if (image != null)
                    {
                        imageUrl = image.Url;
                    }
                }
                else if (!string.IsNullOrEmpty(input.Image.Url))
                {
                    imageUrl = input.Image.Url;
                }
            }

            string videoUrl = string.Empty;
            if (input.Video != null)
            {
                if (input.Video.Id != null && input.Video.Id != Guid.Empty)
                {
                    var video = await _filesRepository.FirstOrDefaultAsync(x => x.Id == input.Video.Id);
                    if (video != null)
                    {
                        videoUrl = video.Url;
                    }
                }
                else if (!string.IsNullOrEmpty(input.Video.Url))
                {
                    videoUrl = input.Video.Url;
                }
            }

            string audioUrl = string.Empty;
            if (input.Audio != null)
            {
                if (input.Audio.Id != null && input.Audio.Id != Guid.Empty)
                {
                    var audio = await _filesRepository.FirstOrDefaultAsync(x => x.Id == input.Audio.Id);
                    if (audio != null)
                    {
                        audioUrl = audio.Url;
                    }
                }
                else if (!string.IsNullOrEmpty(input.Audio.Url))
                {
                    audioUrl = input.Audio.Url;
                }
            }

            // The manager applies the new values to the loaded entity, and the next line saves it.
            model = await _testItemsManager.UpdateAsync(
                model, 
                input.Title, 
                imageUrl, videoUrl, audioUrl,
                input.Status, 
                JsonHelper.SerializeObject(input.Config), 
                input.Sort
            );

            // The entity returned by the repository update is mapped into the response.
            model = await _testItemsRepository.UpdateAsync(model);

            return ObjectMapper.Map<TestItems, TestItemsUpdateResponseDto>(model);
        }

        /// <summary>
        /// 删除信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task DeleteAsync(Guid id)
        {
            // Deletion follows the same order of checks: the item must exist, then its test must
            // exist and be of system type.
            var model = await _testItemsRepository.FirstOrDefaultAsync(x => x.Id == id);
            if (model == null)
            {
                throw new DataNotExistsErrorException(nameof(id));
            }

            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == model.TestId);
            if (test == null)
            {
                throw new DataNotExistsErrorException(model.TestId.ToString());
            }
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }

            // Deletes by the loaded item's id, only after every check above has passed.
            await _testItemsRepository.DeleteAsync(x => x.Id == model.Id);
        }

        /// <summary>
        /// 查询分页列表
        /// </summary>
        /// <returns></returns>
        public virtual async Task<PagedResultDto<TestItemsPageResponseDto>> GetPageAsync(TestItemsPageRequestDto input)
        {
            // Paging is scoped to one test, so that test is validated before any items are
            // queried.
            var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == input.TestId);
            if (test == null)
            {
                throw new DataNotExistsErrorException(input.TestId.ToString());
            }
            if (test.Type != TestType.System)
            {
                throw new OnlyCanSelectSystemTestErrorException();
            }

            // This empty result is replaced by the filled one before the method returns.
            var dto = new PagedResultDto<TestItemsPageResponseDto>();

            // The page request carries only size and skip, with no sorting field. Items are paged
            // by Sort, highest first, then newest first.
            var pagedResultRequestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount()
            };

            // The query is built from the repository's queryable and runs when Count and ToList
            // are called.
            var queryable = await _testItemsRepository.GetQueryableAsync();

            // Only items of the requested test are listed.
            queryable = queryable.Where(testItems => testItems.TestId == input.TestId);
            // The status filter is applied only when a status was supplied.
            queryable = queryable.WhereIf(input.Status.HasValue, x => x.Status == input.Status);
            // The emptiness check uses the raw keyword, but the match uses the trimmed keyword. A
            // keyword of only spaces therefore becomes an empty substring that matches every
            // title.
            queryable = queryable.WhereIf(!String.IsNullOrEmpty(input.Keyword), x => x.Title.Contains(input.Keyword.Trim()));

            // The total is counted on the filtered query before paging, so it covers every match
            // and not only the current page.
            var queryCount = queryable.Count();
            // PageBy applies SkipCount and MaxResultCount after the ordering. For example, page
            // size 10 with a skip count of 20 returns the 21st to 30th items, by Sort and then
            // CreationTime, both descending.
            var pageItems = queryable.OrderByDescending(x => x.Sort).ThenByDescending(x => x.CreationTime).PageBy(pagedResultRequestDto).ToList();
            var pageDtos = ObjectMapper.Map<List<TestItems>, List<TestItemsPageResponseDto>>(pageItems);

            // Pairs the full match count with the mapped items of this page only.
            dto = new PagedResultDto<TestItemsPageResponseDto>(queryCount, pageDtos);

            return dto;
        }
    }
}
