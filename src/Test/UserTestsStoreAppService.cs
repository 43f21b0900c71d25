/*
 * Lets a store user assign tests to users: each pair of a requested test and a requested user gets
 * a new store-type user-test record dated today. The request must carry at least one user id and
 * one test id. The caller must also belong to a store in the given channel. If either check fails,
 * an exception is raised before anything is written. Test ids that match no test are skipped
 * silently, and so are store-type tests not linked to the caller's store.
 */
using System;
using Volo.Abp.Application.Dtos;
using System.Threading.Tasks;
using System.Linq;
using Volo.Abp.Application.Services;
using System.Linq.Expressions;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using QuaviNia.TaldeTia.AIStudy;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;
using QuaviNia.TaldeTia.Site.Exceptions;
using QuaviNia.TaldeTia.AIStudy.Enum;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;
using QuaviNia.TaldeTia.Store.Store;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    /// <summary>
    /// 商户端-用户指派测试
    /// </summary>
    public class UserTestsStoreAppService : AIStudyAppService, IUserTestsStoreAppService
    {
        private readonly IUserTestsRepository _userTestsRepository;
        private readonly UserTestsManager _userTestsManager;
        private readonly ITestsRepository _testsRepository;
        private readonly IStoreTestsRepository _storeTestsRepository;
        private readonly IStoreUsersStoreAppService _storeUsersStoreAppService;
        public UserTestsStoreAppService(IUserTestsRepository userTestsRepository
            , UserTestsManager userTestsManager
            , ITestsRepository testsRepository
            , IStoreTestsRepository storeTestsRepository
            , IStoreUsersStoreAppService storeUsersStoreAppService
            )
        {
            _userTestsRepository = userTestsRepository;
            _userTestsManager = userTestsManager;
            _testsRepository = testsRepository;
            _storeTestsRepository = storeTestsRepository;
            _storeUsersStoreAppService = storeUsersStoreAppService;
        }

        /// <summary>
        /// 添加用户测试关系表
        /// </summary>
        public async Task InsertAsync(UserTestsCreateDto input)
        {
            if (input.UserIds == null || !input.UserIds.Any())
            {
                // An empty or null list is rejected up front instead of producing no records.
                throw new ParameterValueErrorException(nameof(input.UserIds));
            }
            if (input.TestIds == null || !input.TestIds.Any())
            {
                throw new ParameterValueErrorException(nameof(input.TestIds));
            }
            // The current user is resolved for the request's channel, and its Store decides which
            // store-type tests may be assigned.
            var user = await _storeUsersStoreAppService.GetCurrentUserAsync(input.ChannelId).ConfigureAwait(false);
            if (user.Store == null)
            {
                throw new DataNotExistsErrorException(nameof(user.Store));
            }
            foreach (var testId in input.TestIds)
            {
                var test = await _testsRepository.FirstOrDefaultAsync(x => x.Id == testId).ConfigureAwait(false);
                if (test == null)
                {
                    // Unknown test ids are skipped without error, and the remaining ids are still
                    // processed.
                    continue;
                }
                // Only store-type tests need a link to the caller's store; other test types are
                // assigned without that check.
                if (test.Type == TestType.Store)
                {   
                    var testStore = await _storeTestsRepository.FirstOrDefaultAsync(x=>x.TestId==testId && x.StoreId==user.Store.Id).ConfigureAwait(false);
                    if (testStore == null)
                    {
                        continue;
                    }
                }
                foreach (var userId in input.UserIds)
                {
                    // Example: two usable tests and three users produce six inserts. Each insert
                    // is dated yyyyMMdd by the local clock at the moment it is created.
                    var model = await _userTestsManager.CreateAsync(userId, testId, int.Parse(DateTime.Now.ToString("yyyyMMdd")),UserTestType.Store).ConfigureAwait(false);
                    model = await _userTestsRepository.InsertAsync(model).ConfigureAwait(false);
                }
            }          
            
        }

    }
}
