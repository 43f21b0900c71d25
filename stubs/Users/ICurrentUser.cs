// Stand-in for Volo.Abp.Users: the signed-in user.
namespace Volo.Abp.Users;

public interface ICurrentUser
{
    Guid? Id { get; }
}
