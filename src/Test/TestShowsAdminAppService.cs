/*
 * Handles admin create, read, update, delete and paged listing of test shows. Lookups by id go
 * through the show repository and throw DataNotExistsErrorException when nothing matches. Creates
 * and updates hand the input fields to TestShowsManager to build or change the entity, then save
 * it through the repository and map it to a response DTO. Deletion checks the tests repository
 * first and refuses while a test still references the show. Listing filters by channel, optional
 * status and keyword, then pages the sorted result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.TaldeTia.AIStudy.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Test.Admin.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.Helper;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy.Test;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
  public class TestShowsAdminAppService : AIStudyAppService, ITestShowsAdminAppService
  {
    private readonly ITestShowsRepository _testShowsRepository;
    private readonly TestShowsManager _testShowsManager;
    private readonly ITestsRepository _testsRepository;

    public TestShowsAdminAppService(ITestShowsRepository testShowsRepository, TestShowsManager testShowsManager, ITestsRepository testsRepository)
    {
      _testShowsRepository = testShowsRepository;
      _testShowsManager = testShowsManager;
      _testsRepository = testsRepository;
    }

    public async Task<TestShowsDto> SelectAsync(Guid id)
    {
      var model = await _testShowsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
      if (model == null)
      {
        throw new DataNotExistsErrorException(nameof(id));
      }

      var dto = ObjectMapper.Map<TestShows, TestShowsDto>(model);

      return dto;
    }


    public async Task<TestShowsCreateResponseDto> InsertAsync(TestShowsCreateDto input)
    {
      // The manager builds the entity from the input fields, with Config stored as a JSON string
      // rather than an object.
      var model = await _testShowsManager.CreateAsync(
          input.ChannelId,
          input.Title,
          input.Code,
          input.SubTitle,
          input.Thumb,
          input.Synopsis,
          JsonHelper.SerializeObject(input.Config),
          input.Status,
          input.Sort
          ).ConfigureAwait(false);

      // The manager's result is not saved until this insert, and the entity the insert returns is
      // the one that gets mapped.
      model = await _testShowsRepository.InsertAsync(model).ConfigureAwait(false);

      return ObjectMapper.Map<TestShows, TestShowsCreateResponseDto>(model);
    }

    public async Task<TestShowsUpdateResponseDto> UpdateAsync(Guid id, TestShowsUpdateDto input)
    {
      var model = await _testShowsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
      if (model == null)
      {
        throw new DataNotExistsErrorException(nameof(id));
      }

      // ChannelId is not passed here, so an update keeps the show in its original channel.
      model = await _testShowsManager.UpdateAsync(
          model,
          input.Title,
          input.Code,
          input.SubTitle,
          input.Thumb,
          input.Synopsis,
          JsonHelper.SerializeObject(input.Config),
          input.Status,
          input.Sort
          ).ConfigureAwait(false);

      model = await _testShowsRepository.UpdateAsync(model).ConfigureAwait(false);

      return ObjectMapper.Map<TestShows, TestShowsUpdateResponseDto>(model);
    }


    public async Task DeleteAsync(Guid id)
    {
      var model = await _testShowsRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
      if (model == null)
      {
        throw new DataNotExistsErrorException(nameof(id));
      }

      // One matching test is enough to block the delete, and the exception carries the show's
      // title rather than its id.
      var testUsingShow = await _testsRepository.FirstOrDefaultAsync(x => x.TestShowId == model.Id).ConfigureAwait(false);
      if (testUsingShow != null)
      {
        throw new TestShowInUseErrorException(model.Title);
      }

      await _testShowsRepository.DeleteAsync(x => x.Id == model.Id).ConfigureAwait(false);
    }

    public virtual async Task<PagedResultDto<TestShowsPageResponseDto>> GetPageAsync(TestShowsPageRequestDto input)
    {
      var response = new PagedResultDto<TestShowsPageResponseDto>();
      var pagingDto = new PagedAndSortedResultRequestDto()
      {
        MaxResultCount = input.PageSize,
        SkipCount = input.GetSkipCount()
      };

      var queryable = await _testShowsRepository.GetQueryableAsync().ConfigureAwait(false);

      // WhereIf adds a filter only when its condition holds, so a null Status or an empty Keyword
      // widens the result. The keyword is trimmed before the title match. Shows with equal Sort
      // values list the newest CreateDate first; for example, of two shows with Sort 5, the one
      // created later comes first.
      queryable = queryable.Where(testShows => testShows.ChannelId == input.ChannelId)
          .WhereIf(input.Status.HasValue, x => x.Status == input.Status.Value)
          .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Title.Contains(input.Keyword.Trim()))
          .OrderByDescending(x => x.Sort).ThenByDescending(x => x.CreateDate);

      // The count runs on the filtered query before paging, so totalCount is the full number of
      // matches, not the page length.
      var totalCount = queryable.Count();
      var list = queryable.PageBy(pagingDto).ToList();

      var dtoList = this.ObjectMapper.Map<System.Collections.Generic.List<TestShows>, System.Collections.Generic.List<TestShowsPageResponseDto>>(list);

      response = new PagedResultDto<TestShowsPageResponseDto>(totalCount, dtoList);

      return response;
    }
  }
}
