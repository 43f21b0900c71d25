using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.TaldeTia.Site.Site;

/// <summary>
/// A channel's category, in a tree by ParentId. Written by the Site module.
/// </summary>
public class Categories : Entity<Guid>
{
    public Guid ChannelId { get; set; }

    public Guid? ParentId { get; set; }

    public string Title { get; set; }

    public string ICO { get; set; }

    public int Layer { get; set; }

    public int Sort { get; set; }

    public bool IsActived { get; set; }
}

public interface ICategoriesRepository : IRepository<Categories, Guid>
{
}
