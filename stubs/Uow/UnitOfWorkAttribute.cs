// Stand-in for Volo.Abp.Uow: the attribute. The EF Core stand-in saves each change as it is made.
namespace Volo.Abp.Uow;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Interface)]
public class UnitOfWorkAttribute : Attribute
{
}
