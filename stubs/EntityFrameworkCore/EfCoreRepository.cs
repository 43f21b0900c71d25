// Stand-in for Volo.Abp.EntityFrameworkCore: its module and the generic repository, handed on to
// EF Core. Each change is saved at once; inserts get a new Guid id and the creation audit members,
// updates the modification ones.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;
using Volo.Abp.Users;

namespace Volo.Abp.EntityFrameworkCore;

public class AbpEntityFrameworkCoreModule : AbpModule
{
}

public abstract class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency
    where TDbContext : DbContext
    where TEntity : class
{
    private readonly IServiceProvider _serviceProvider;

    protected EfCoreRepository(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    protected TDbContext DbContext => _serviceProvider.GetRequiredService<TDbContext>();

    protected DbSet<TEntity> DbSet => DbContext.Set<TEntity>();

    public Task<IQueryable<TEntity>> GetQueryableAsync()
    {
        return Task.FromResult<IQueryable<TEntity>>(DbSet);
    }

    public Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return DbSet.FirstOrDefaultAsync(predicate);
    }

    public Task<List<TEntity>> GetListAsync()
    {
        return DbSet.ToListAsync();
    }

    public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return DbSet.Where(predicate).ToListAsync();
    }

    public async Task<TEntity> InsertAsync(TEntity entity)
    {
        await InsertManyAsync(new[] { entity });
        return entity;
    }

    public async Task InsertManyAsync(IEnumerable<TEntity> entities)
    {
        foreach (var entity in entities)
        {
            if (entity is Entity<Guid> withGuid && withGuid.Id == Guid.Empty)
            {
                // A random Guid, whereas ABP's default generator gives sequential ones.
                withGuid.Id = Guid.NewGuid();
            }
            if (entity is FullAuditedAggregateRoot<TKey> audited)
            {
                audited.CreationTime = DateTime.Now;
                audited.CreatorId = CurrentUserId;
            }
            DbSet.Add(entity);
        }
        await DbContext.SaveChangesAsync();
    }

    public async Task<TEntity> UpdateAsync(TEntity entity)
    {
        if (entity is FullAuditedAggregateRoot<TKey> audited)
        {
            audited.LastModificationTime = DateTime.Now;
            audited.LastModifierId = CurrentUserId;
        }
        DbSet.Update(entity);
        await DbContext.SaveChangesAsync();
        return entity;
    }

    public async Task DeleteAsync(TEntity entity)
    {
        // The row is removed for good and IsDeleted, DeleterId and DeletionTime stay unset,
        // whereas ABP soft-deletes a full-audited entity by setting them and then hides it from
        // queries.
        DbSet.Remove(entity);
        await DbContext.SaveChangesAsync();
    }

    public async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate)
    {
        DbSet.RemoveRange(await DbSet.Where(predicate).ToListAsync());
        await DbContext.SaveChangesAsync();
    }

    public Task DeleteDirectAsync(Expression<Func<TEntity, bool>> predicate)
    {
        return DbSet.Where(predicate).ExecuteDeleteAsync();
    }

    private Guid? CurrentUserId => _serviceProvider.GetService<ICurrentUser>()?.Id;
}
