// Stand-in for Volo.Abp.Ddd.Domain (Volo.Abp.Domain.Entities and .Auditing): the entity bases.
namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; set; }
    }
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>
    /// An entity with creation, modification and deletion audit members; the repository sets the
    /// creation and modification ones.
    /// </summary>
    public abstract class FullAuditedAggregateRoot<TKey> : Entity<TKey>
    {
        public virtual DateTime CreationTime { get; set; }

        public virtual Guid? CreatorId { get; set; }

        public virtual DateTime? LastModificationTime { get; set; }

        public virtual Guid? LastModifierId { get; set; }

        public virtual bool IsDeleted { get; set; }

        public virtual Guid? DeleterId { get; set; }

        public virtual DateTime? DeletionTime { get; set; }
    }
}
