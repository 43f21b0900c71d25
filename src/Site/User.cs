using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.TaldeTia.Site.User;

/// <summary>
/// A user of the platform. Written by the sign-in and user parts of the platform.
/// </summary>
public class IdentityUser : Entity<Guid>
{
    public string Name { get; set; }
}

public interface IIdentityUserRepository : IRepository<IdentityUser, Guid>
{
    Task<List<IdentityUser>> GetListByIdsAsync(List<Guid> ids);

    Task<List<IdentityUser>> GetListByIdListAsync(List<Guid> ids);
}
