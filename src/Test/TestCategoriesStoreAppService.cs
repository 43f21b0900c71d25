/*
 * Has the same insert, delete and replace steps as the admin service, against the store DTO. Rows
 * come from TestCategoriesManager.CreateAsync given TestId and CategoryIds. Deletion matches rows
 * by TestId, so UpdateAsync swaps a test's whole category set rather than merging into it.
 */
using System;
using QuaviNia.TaldeTia.AIStudy.Test.Store;
using System.Threading.Tasks;
using QuaviNia.TaldeTia.AIStudy.Test.Store.Dtos;
using QuaviNia.TaldeTia.AIStudy.Test.Manager;


namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class TestCategoriesStoreAppService : AIStudyAppService, ITestCategoriesStoreAppService
    {
        private readonly ITestCategoriesRepository _testCategoriesRepository;
        private readonly TestCategoriesManager _testCategoriesManager;

        public TestCategoriesStoreAppService(ITestCategoriesRepository testCategoriesRepository, TestCategoriesManager testCategoriesManager)
        {
            _testCategoriesRepository = testCategoriesRepository;
            _testCategoriesManager = testCategoriesManager;
        }


        public async Task InsertAsync(TestCategoriesCreateDto input)
        {
            // The manager creates the entities, and the repository then saves the whole returned
            // collection through InsertManyAsync.
            var testCategories = await _testCategoriesManager.CreateAsync(input.TestId, input.CategoryIds).ConfigureAwait(false);
            await _testCategoriesRepository.InsertManyAsync(testCategories).ConfigureAwait(false);
        }


        public async Task DeleteAsync(Guid testId)
        {
            // The predicate matches only TestId, so every row for that test is targeted whatever
            // its category.
            await _testCategoriesRepository.DeleteDirectAsync(x => x.TestId == testId).ConfigureAwait(false);
        }


        public async Task UpdateAsync(TestCategoriesCreateDto input)
        {
            // Calling delete before insert keeps only the new CategoryIds; reversing the order
            // would delete the fresh rows too.
            await DeleteAsync(input.TestId).ConfigureAwait(false);
            await InsertAsync(input).ConfigureAwait(false);
        }
    }
}
