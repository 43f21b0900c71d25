/*
 * Declares the store entities and repositories and a service that finds the signed-in user's store
 * membership. All three public methods go through one private query. It joins store users to
 * stores on StoreId and keeps the current user's rows, optionally only those on one channel. The
 * result is copied into a DTO whose Store and Data are null when no row matches.
 */
using QuaviNia.TaldeTia.Store.Store.Store.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.Store
{
    public class StoreApplicationModule : AbpModule
    {
    }
}

namespace QuaviNia.TaldeTia.Store.Store
{
    /// <summary>
    /// A merchant's store on a channel. Written by the store part of the platform.
    /// </summary>
    public class Stores : Entity<Guid>
    {
        public Guid ChannelId { get; set; }

        public Guid? OrganizationId { get; set; }
    }

    /// <summary>
    /// A user who works for a store. Written by the store part of the platform.
    /// </summary>
    public class StoreUsers : Entity<Guid>
    {
        public Guid StoreId { get; set; }

        public Guid UserId { get; set; }

        public bool IsAdministrator { get; set; }
    }

    public interface IStoresRepository : IRepository<Stores, Guid>
    {
    }

    public interface IStoreUsersRepository : IRepository<StoreUsers, Guid>
    {
    }

    public interface IStoreUsersStoreAppService : IApplicationService
    {
        /// <summary>
        /// The signed-in user's store on the channel; Store is null when there is none.
        /// </summary>
        Task<StoreUsersCurrentDto> GetCurrentUserAsync(Guid channelId);

        /// <summary>
        /// The signed-in user's store user record (Data) and whether they are an administrator.
        /// </summary>
        Task<StoreUsersCurrentDto> CurrentAsync();

        /// <summary>
        /// The signed-in user's store user record with its store's organization.
        /// </summary>
        Task<StoreUsersCurrentDto> GetCurrentStoreUsersAsync();
    }

    public class StoreUsersStoreAppService : ApplicationService, IStoreUsersStoreAppService
    {
        private readonly IStoreUsersRepository _storeUsersRepository;
        private readonly IStoresRepository _storesRepository;

        public StoreUsersStoreAppService(IStoreUsersRepository storeUsersRepository, IStoresRepository storesRepository)
        {
            _storeUsersRepository = storeUsersRepository;
            _storesRepository = storesRepository;
        }

        /// <summary>
        /// Only this method narrows the search to one channel; the other two accept a membership on
        /// any channel.
        /// </summary>
        public Task<StoreUsersCurrentDto> GetCurrentUserAsync(Guid channelId)
        {
            return GetStoreUserAsync(channelId);
        }

        public Task<StoreUsersCurrentDto> CurrentAsync()
        {
            return GetStoreUserAsync(null);
        }

        /// <summary>
        /// Gives the same result as CurrentAsync, organization included, since both pass no
        /// channel.
        /// </summary>
        public Task<StoreUsersCurrentDto> GetCurrentStoreUsersAsync()
        {
            return GetStoreUserAsync(null);
        }

        private async Task<StoreUsersCurrentDto> GetStoreUserAsync(Guid? channelId)
        {
            var storeUsers = await _storeUsersRepository.GetQueryableAsync().ConfigureAwait(false);
            var stores = await _storesRepository.GetQueryableAsync().ConfigureAwait(false);
            // The query runs on the database when FirstOrDefault is called. It has no ordering, so
            // for a user in several stores the row returned is whichever the database yields
            // first.
            var current = (from storeUser in storeUsers
                           join store in stores on storeUser.StoreId equals store.Id
                           where storeUser.UserId == CurrentUser.Id && (channelId == null || store.ChannelId == channelId)
                           select new { storeUser, store }).FirstOrDefault();
            // No match gives an empty DTO with Store and Data null, IsAdministrator false and
            // OrganizationId null. Callers must check Store or Data before reading ids.
            if (current == null)
            {
                return new StoreUsersCurrentDto();
            }
            // Store.Id and Data.StoreId always hold the same id, because the join requires them to
            // be equal.
            return new StoreUsersCurrentDto
            {
                Store = new StoreUsersCurrentDtoStore { Id = current.store.Id },
                Data = new StoreUsersCurrentDtoData { StoreId = current.storeUser.StoreId },
                IsAdministrator = current.storeUser.IsAdministrator,
                OrganizationId = current.store.OrganizationId
            };
        }
    }
}

namespace QuaviNia.TaldeTia.Store.Store.Store.Dtos
{
    public class StoreUsersCurrentDto
    {
        public StoreUsersCurrentDtoStore Store { get; set; }

        public StoreUsersCurrentDtoData Data { get; set; }

        public bool IsAdministrator { get; set; }

        /// <summary>
        /// Null both when the store has no organization and when the user has no store.
        /// </summary>
        public Guid? OrganizationId { get; set; }
    }

    public class StoreUsersCurrentDtoStore
    {
        public Guid Id { get; set; }
    }

    public class StoreUsersCurrentDtoData
    {
        public Guid StoreId { get; set; }
    }
}
