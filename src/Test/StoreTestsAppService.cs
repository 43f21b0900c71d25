/*
 * Keeps an injected IStoreTestsRepository in a read-only field, assigned once in the constructor;
 * the class declares no other members.
 */
using QuaviNia.TaldeTia.AIStudy;
using QuaviNia.TaldeTia.AIStudy.Test.Interface;


namespace QuaviNia.TaldeTia.AIStudy.Test
{
    public class StoreTestsAppService : AIStudyAppService, IStoreTestsAppService
    {
        private readonly IStoreTestsRepository _storeTestsRepository;

        public StoreTestsAppService(IStoreTestsRepository storeTestsRepository)
        {
            _storeTestsRepository = storeTestsRepository;
        }
    }
}
