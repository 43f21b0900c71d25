/*
 * Application service for tags; it only receives its tags repository through the constructor and
 * keeps it in a field.
 */
namespace QuaviNia.TaldeTia.AIStudy.Test
{

    /// <summary>
    /// 标签应用服务实现类
    /// </summary>
    public class TestTagsAppService : AIStudyAppService, ITestTagsAppService
    {
        private readonly ITestTagsRepository _repository;

        public TestTagsAppService(ITestTagsRepository repository)
        {
            _repository = repository;
        }
    }

}
