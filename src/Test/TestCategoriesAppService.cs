/*
 * Holds an injected ITestCategoriesRepository in a read-only field and declares no methods beyond
 * those inherited from AIStudyAppService.
 */
using QuaviNia.TaldeTia.AIStudy.Test;


namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class TestCategoriesAppService : AIStudyAppService, ITestCategoriesAppService
    {
        private readonly ITestCategoriesRepository _repository;


        public TestCategoriesAppService(ITestCategoriesRepository repository)
        {
            _repository = repository;
        }
    }
}
