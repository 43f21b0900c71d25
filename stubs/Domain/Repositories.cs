// Stand-in for Volo.Abp.Ddd.Domain (Volo.Abp.Domain.Repositories and .Services): the repository
// members that the services call, and the domain service base.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : class
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);

        Task<List<TEntity>> GetListAsync();

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);

        Task<TEntity> InsertAsync(TEntity entity);

        Task InsertManyAsync(IEnumerable<TEntity> entities);

        Task<TEntity> UpdateAsync(TEntity entity);

        Task DeleteAsync(TEntity entity);

        Task DeleteAsync(Expression<Func<TEntity, bool>> predicate);

        Task DeleteDirectAsync(Expression<Func<TEntity, bool>> predicate);
    }

    public static class AbpQueryableAsyncExtensions
    {
        public static Task<List<T>> ToListAsync<T>(this IQueryable<T> query)
        {
            return EntityFrameworkQueryableExtensions.ToListAsync(query);
        }
    }
}

namespace Volo.Abp.Domain.Services
{
    /// <summary>
    /// Base of domain services (managers); each is registered by convention.
    /// </summary>
    public abstract class DomainService : ITransientDependency
    {
    }
}
