using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace QuaviNia.TaldeTia.AICharacter
{
    public class AICharacterApplicationModule : AbpModule
    {
    }
}

namespace QuaviNia.TaldeTia.AICharacter.Character
{
    /// <summary>
    /// A voice of a speech service: the service's account and its code for the voice. Written by
    /// the AI character part of the platform.
    /// </summary>
    public class Timbres : Entity<Guid>
    {
        public Guid ThirdPartyAppConfigId { get; set; }

        public int ThirdPartyTimbresCode { get; set; }
    }

    public interface ITimbresRepository : IRepository<Timbres, Guid>
    {
    }
}
