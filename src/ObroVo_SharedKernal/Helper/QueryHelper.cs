/*
 * Sorting and zero-based paging helpers. Only isAsc true sorts ascending, and page 0 is the first
 * page.
 */
namespace ObroVo_SharedKernal.Helper;

public static class QueryHelper
{
	public static IOrderedQueryable<T> SortBy<T, TKey>(this IQueryable<T> query, Expression<Func<T, TKey>> key, bool? isAsc) =>
		isAsc == true ? query.OrderBy(key) : query.OrderByDescending(key);

	public static IQueryable<T> Page<T>(this IQueryable<T> query, int pageSize, int pageNum) => query.Skip(pageNum * pageSize).Take(pageSize);
}
