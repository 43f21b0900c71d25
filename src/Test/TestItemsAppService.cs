/*
 * User-side application service for question items; it receives the item repository through its
 * constructor and defines no operations of its own.
 */
using Volo.Abp.Domain.Repositories;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;

namespace QuaviNia.TaldeTia.AIStudy.Test
{
    //用户模块数据查询服务

    /// <summary>
    /// 答题_题目用户应用
    /// </summary>
    public class TestItemsAppService : AIStudyAppService, ITestItemsAppService
    {
        private readonly ITestItemsRepository _testItemsRepository;

        /// <summary>
        /// 构造函数
        /// </summary>
        public TestItemsAppService(
            ITestItemsRepository testItemsRepository
            )
        {
            _testItemsRepository = testItemsRepository;
        }
    }
}
