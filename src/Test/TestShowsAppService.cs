/*
 * Holds a test show repository injected through its constructor and declares no methods of its
 * own.
 */
namespace QuaviNia.TaldeTia.AIStudy.Test
{
  public class TestShowsAppService : AIStudyAppService, ITestShowsAppService
  {
    private readonly ITestShowsRepository _testShowsRepository;

    public TestShowsAppService(ITestShowsRepository testShowsRepository)
    {
      _testShowsRepository= testShowsRepository;
    }
  }
}
