/*
 * Declares product catalogue operations: product CRUD, expiry batches and their item codes, admin
 * and storefront listings, favourites, and spreadsheet exports, including blank guides used for
 * importing items and plan prices.
 */
namespace ObroVo_Repositories.Product;

public interface IProductRepository
{
	Task AddAsync(AddProductDto formDto);
	Task UpdateAsync(UpdateProductDto formDto);
	/// <summary>
	/// force allows removal even when the product still has items.
	/// </summary>
	Task RemoveAsync(Guid id, bool force);
	Task UpdateProductExpireDateAsync(Guid productExpireDateId, DateTime newExpireDate);
	Task RemoveProductExpireDateAsync(Guid productExpireDateId);
	Task AddProductItemsAsync(IFormFile items, Guid productExpireId);
	/// <summary>
	/// Adds items to the batch with this exact expire date, creating the batch when none exists.
	/// </summary>
	Task AddProductItemsByProductIdAsync(IFormFile items, Guid productId, DateTime expireDate);
	Task<CommonResponseDto<List<ProductDto>>> GetAllAsync(string? search, IEnumerable<Guid>? categoryIds, int pageSize, int pageNum, double? fromPrice, double? toPrice, DateTime? from, DateTime? to, ProductSort productSort, bool isAsc);
	/// <summary>
	/// Favourite and previous-purchase filters apply only when their flag is true, and prices
	/// follow the caller's plan.
	/// </summary>
	Task<CommonResponseDto<List<ProductDto>>> GetAllForWebsiteAsync(string? search, IEnumerable<Guid>? categoryIds, int pageSize, int pageNum, bool? getAllFavorite, bool? previouslyPurchase, ProductSort productSort, bool isAsc, double? fromPrice, double? toPrice, DateTime? from, DateTime? to);
	Task<CommonResponseDto<ProductDetailsDto>> GetAsync(Guid id);
	Task AddToFavoriteAsync(Guid productId);
	Task RemoveFromFavoriteAsync(Guid productId);
	(FileDto file, MemoryStream stream) ExportProductGuideImportExcelFile();
	Task<(FileDto file, MemoryStream stream)> ExportProductPlanGuideImportExcelFileAsync(string? search, IEnumerable<Guid>? categoryIds, double? fromPrice, double? toPrice, DateTime? from, DateTime? to);
	Task<(FileDto file, MemoryStream stream)> ExportProductPlanFileByPlanIdAsync(Guid planId, string? search, IEnumerable<Guid>? categoryIds, double? fromOriginalPrice, double? toOriginalPrice, double? fromPlanPrice, double? toPlanPrice, DateTime? from, DateTime? to);
	Task<(FileDto file, MemoryStream stream)> ExportProductItemAsync(Guid productExpireId);
	Task<(FileDto file, MemoryStream stream)> ExportAllProductItemAsync(Guid productId);
}
