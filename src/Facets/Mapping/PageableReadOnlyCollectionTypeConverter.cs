/*
 * Maps a pageable collection by mapping its items with the current mapper and copying its total
 * count.
 */
using System.Collections.Immutable;
using AutoMapper;
using Core.Contracts.Http;

namespace Platform.Products.LegacyRussian.Facets.Mapping;

public class PageableReadOnlyCollectionTypeConverter<TSource, TDestination> :
    ITypeConverter<IPageableReadOnlyCollection<TSource>, IPageableReadOnlyCollection<TDestination>>
{
    /// <summary>
    /// The destination argument is ignored and a new collection is built. TotalCount is copied, not
    /// recounted from Items.
    /// </summary>
    public IPageableReadOnlyCollection<TDestination> Convert(
        IPageableReadOnlyCollection<TSource> source,
        IPageableReadOnlyCollection<TDestination> destination,
        ResolutionContext context) =>
        new PageableReadOnlyCollection<TDestination>
        {
            TotalCount = source.TotalCount,
            Items = context.Mapper.Map<IEnumerable<TSource>, IEnumerable<TDestination>>(source.Items).ToImmutableList()
        };
}
