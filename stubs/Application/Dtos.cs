// Stand-in for Volo.Abp.Ddd.Application.Contracts (Volo.Abp.Application.Dtos): the paging DTOs
// and PageBy over a paging request.
using Volo.Abp.Application.Dtos;

namespace Volo.Abp.Application.Dtos
{
    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }

        /// <summary>
        /// This stub accepts any MaxResultCount, while ABP validates it against a range and an
        /// upper limit of 1000.
        /// </summary>
        public int MaxResultCount { get; set; } = 10;

        public string Sorting { get; set; }
    }

    public class PagedResultDto<T>
    {
        public PagedResultDto()
        {
        }

        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }

        public long TotalCount { get; set; }

        public IReadOnlyList<T> Items { get; set; } = new List<T>();
    }
}

namespace System.Linq
{
    public static class AbpPagedResultQueryableExtensions
    {
        public static IQueryable<T> PageBy<T>(this IQueryable<T> query, PagedAndSortedResultRequestDto request)
        {
            return query.PageBy(request.SkipCount, request.MaxResultCount);
        }
    }
}
