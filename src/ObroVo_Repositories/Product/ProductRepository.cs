/*
 * Stores products, their expiry batches and the item codes in each batch, and builds the product
 * listings. Filter narrows by search, category and creation date; List sorts, projects with ToDto
 * and applies price bounds to the effective price, the plan price when one exists and the list
 * price otherwise. PlanRepo and the exports reuse these static helpers. An item counts as sold
 * once OrderItemId is set, which drives stock counts, removal checks and exports.
 */
namespace ObroVo_Repositories.Product;

public class ProductRepository(AppDbContext db, IWebHostEnvironment environment, IHttpContextAccessor accessor,
	IStringLocalizer<SharedResource> localizer) : IProductRepository
{
	/// <summary>
	/// Generic so the same mapping fills ProductDto and ProductDetailsDto; today is taken once as
	/// the UTC date and compared as a constant inside the query.
	/// </summary>
	public static Expression<Func<ObroVo_Models.Product, T>> ToDto<T>(Guid? planId, Guid userId) where T : ProductDto, new()
	{
		var today = DateTime.UtcNow.Date;
		return p => new T
		{
			Id = p.Id, Name = p.Name, Description = p.Description, Price = p.Price, Image = p.Image,
			PlanPrice = p.PlanProducts.Where(pp => pp.PlanId == planId).Select(pp => (double?)pp.Price).FirstOrDefault(),
			PlanProductId = p.PlanProducts.Where(pp => pp.PlanId == planId).Select(pp => (Guid?)pp.Id).FirstOrDefault(),
			CategoryId = p.CategoryId, CategoryName = p.Category!.Name,
			Quantity = p.ExpireDates.Where(e => e.ExpireDate >= today).SelectMany(e => e.Items).Count(i => i.OrderItemId == null),
			IsFavorite = p.FavoredBy.Any(u => u.Id == userId),
			CreationDate = p.CreationDate
		};
	}

	public static IQueryable<ObroVo_Models.Product> Filter(IQueryable<ObroVo_Models.Product> products, string? search, IEnumerable<Guid>? categoryIds,
		DateTime? from, DateTime? to)
	{
		// Copied to a list once so the query can translate Contains; null and empty both mean
		// every category.
		var ids = categoryIds?.ToList() ?? [];
		return products.Where(p => string.IsNullOrEmpty(search) || p.Name.Contains(search) || p.Category!.Name.Contains(search))
			.Where(p => ids.Count == 0 || ids.Contains(p.CategoryId))
			.Where(p => from == null || p.CreationDate >= from)
			.Where(p => to == null || p.CreationDate <= to);
	}

	public static IQueryable<ProductDto> List(IQueryable<ObroVo_Models.Product> products, Guid? planId, Guid userId, ProductSort? productSort, bool? isAsc,
		double? fromPrice, double? toPrice)
	{
		var today = DateTime.UtcNow.Date;
		// Sorting by From orders by the earliest unexpired batch that still has unsold items, and
		// products with none sort on a null key; null or unknown sort values use creation date.
		products = productSort switch
		{
			ProductSort.From => products.SortBy(p => p.ExpireDates.Where(e => e.ExpireDate >= today && e.Items.Any(i => i.OrderItemId == null))
				.Min(e => (DateTime?)e.ExpireDate), isAsc),
			ProductSort.Name => products.SortBy(p => p.Name, isAsc),
			_ => products.SortBy(p => p.CreationDate, isAsc)
		};
		// Price bounds apply to the effective price after projection: with Price 10 and PlanPrice
		// 8, fromPrice 9 excludes the product.
		var dtos = products.Select(ToDto<ProductDto>(planId, userId))
			.Where(d => fromPrice == null || (d.PlanPrice ?? d.Price) >= fromPrice)
			.Where(d => toPrice == null || (d.PlanPrice ?? d.Price) <= toPrice);
		// Price sorting also uses the effective price, so it has to come after the projection.
		return productSort == ProductSort.Price ? dtos.SortBy(d => d.PlanPrice ?? d.Price, isAsc) : dtos;
	}

	public async Task AddAsync(AddProductDto formDto)
	{
		await FillAsync(db.Products.Add(new()).Entity, formDto);
		await db.SaveChangesAsync();
	}

	public async Task UpdateAsync(UpdateProductDto formDto)
	{
		await FillAsync(await FindAsync(formDto.Id), formDto);
		await db.SaveChangesAsync();
	}

	private async Task FillAsync(ObroVo_Models.Product product, AddProductDto formDto)
	{
		if (!await db.Categories.AnyAsync(c => c.Id == formDto.CategoryId)) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		product.Name = formDto.Name;
		product.Description = formDto.Description;
		product.Price = formDto.Price;
		product.CategoryId = formDto.CategoryId;
		// When SaveFileAsync yields null the current image is kept, so an update without a new
		// image leaves it unchanged.
		product.Image = await formDto.Image.SaveFileAsync(environment.WebRootPath) ?? product.Image;
	}

	private async Task<ObroVo_Models.Product> FindAsync(Guid id) =>
		await db.Products.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task RemoveAsync(Guid id, bool force)
	{
		var product = await FindAsync(id);
		// Without force, any item in any batch, sold or not, blocks removal; the lookup runs
		// first, so an unknown id gives NotFound.
		if (!force && await db.ProductItems.AnyAsync(i => i.ProductExpireDate!.ProductId == id)) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		db.Products.Remove(product);
		await db.SaveChangesAsync();
	}

	private async Task<ProductExpireDate> FindBatchAsync(Guid id) =>
		await db.ProductExpireDates.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task UpdateProductExpireDateAsync(Guid productExpireDateId, DateTime newExpireDate)
	{
		(await FindBatchAsync(productExpireDateId)).ExpireDate = newExpireDate;
		await db.SaveChangesAsync();
	}

	public async Task RemoveProductExpireDateAsync(Guid productExpireDateId)
	{
		var batch = await FindBatchAsync(productExpireDateId);
		// A batch can be removed only while none of its items is sold.
		if (await db.ProductItems.AnyAsync(i => i.ProductExpireDateId == batch.Id && i.OrderItemId != null))
			throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		db.ProductExpireDates.Remove(batch);
		await db.SaveChangesAsync();
	}

	public async Task AddProductItemsAsync(IFormFile items, Guid productExpireId) => await AddItemsAsync(items, await FindBatchAsync(productExpireId));

	public async Task AddProductItemsByProductIdAsync(IFormFile items, Guid productId, DateTime expireDate)
	{
		await FindAsync(productId);
		// Batches match on the exact ExpireDate value; a new batch is only tracked here and is
		// saved together with its items.
		var batch = await db.ProductExpireDates.FirstOrDefaultAsync(e => e.ProductId == productId && e.ExpireDate == expireDate)
					?? db.ProductExpireDates.Add(new() { ProductId = productId, ExpireDate = expireDate }).Entity;
		await AddItemsAsync(items, batch);
	}

	private async Task AddItemsAsync(IFormFile items, ProductExpireDate batch)
	{
		// Rows with a blank or missing Code are skipped and the rest are added as they are,
		// repeated codes included; a file with no codes throws before saving, so no empty batch is
		// created.
		var codes = ExcelHelper.Read(items).Select(row => row.GetValueOrDefault("Code")).Where(code => !string.IsNullOrEmpty(code)).ToList();
		if (codes.Count == 0) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		batch.Items.AddRange(codes.Select(code => new ProductItem { Code = code! }));
		await db.SaveChangesAsync();
	}

	public async Task<CommonResponseDto<List<ProductDto>>> GetAllAsync(string? search, IEnumerable<Guid>? categoryIds, int pageSize, int pageNum,
		double? fromPrice, double? toPrice, DateTime? from, DateTime? to, ProductSort productSort, bool isAsc) =>
		new() { Data = await List(Filter(db.Products, search, categoryIds, from, to), null, Guid.Empty, productSort, isAsc, fromPrice, toPrice).Page(pageSize, pageNum).ToListAsync() };

	public async Task<CommonResponseDto<List<ProductDto>>> GetAllForWebsiteAsync(string? search, IEnumerable<Guid>? categoryIds, int pageSize, int pageNum,
		bool? getAllFavorite, bool? previouslyPurchase, ProductSort productSort, bool isAsc, double? fromPrice, double? toPrice, DateTime? from, DateTime? to)
	{
		var userId = accessor.GetUserId();
		// The caller's plan id, null when the user has no plan, steers PlanPrice in every row.
		var planId = await db.Users.Where(u => u.Id == userId).Select(u => u.PlanId).FirstOrDefaultAsync();
		var products = Filter(db.Products, search, categoryIds, from, to)
			.Where(p => getAllFavorite != true || p.FavoredBy.Any(u => u.Id == userId))
			.Where(p => previouslyPurchase != true || db.OrderItems.Any(i => i.ProductId == p.Id && i.Order!.UserId == userId && i.Order.Status == OrderStatus.Accepted));
		return new() { Data = await List(products, planId, userId, productSort, isAsc, fromPrice, toPrice).Page(pageSize, pageNum).ToListAsync() };
	}

	public async Task<CommonResponseDto<ProductDetailsDto>> GetAsync(Guid id)
	{
		var dto = await db.Products.Where(p => p.Id == id).Select(ToDto<ProductDetailsDto>(null, Guid.Empty)).FirstOrDefaultAsync()
				  ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);
		// Batches are listed by earliest expiry first, expired ones included, each with its total
		// and sold item counts.
		dto.ExpireDates = await db.ProductExpireDates.Where(e => e.ProductId == id).OrderBy(e => e.ExpireDate).Select(e => new ProductExpireDateDto
		{
			Id = e.Id, ExpireDate = e.ExpireDate, ItemsCount = e.Items.Count, SoldCount = e.Items.Count(i => i.OrderItemId != null)
		}).ToListAsync();
		return new() { Data = dto };
	}

	public async Task AddToFavoriteAsync(Guid productId)
	{
		// Favorites are loaded so the duplicate check and RemoveAll see the current list;
		// FirstAsync throws when the signed-in user has no row.
		var user = await db.Users.Include(u => u.Favorites).FirstAsync(u => u.Id == accessor.GetUserId());
		if (user.Favorites.All(p => p.Id != productId)) user.Favorites.Add(await FindAsync(productId));
		await db.SaveChangesAsync();
	}

	public async Task RemoveFromFavoriteAsync(Guid productId)
	{
		var user = await db.Users.Include(u => u.Favorites).FirstAsync(u => u.Id == accessor.GetUserId());
		user.Favorites.RemoveAll(p => p.Id == productId);
		await db.SaveChangesAsync();
	}

	/// <summary>
	/// Take(0) leaves the sequence empty, so only its element type, with the Code property
	/// AddItemsAsync reads, describes the sheet.
	/// </summary>
	public (FileDto file, MemoryStream stream) ExportProductGuideImportExcelFile() =>
		ExcelHelper.Export(new[] { new { Code = "" } }.Take(0), "ProductItemsGuide");

	/// <summary>
	/// Exports ProductId, Name, Price and a blank PlanPrice per product, the columns PlanRepo's
	/// import reads; rows left blank there are skipped.
	/// </summary>
	public async Task<(FileDto file, MemoryStream stream)> ExportProductPlanGuideImportExcelFileAsync(string? search, IEnumerable<Guid>? categoryIds,
		double? fromPrice, double? toPrice, DateTime? from, DateTime? to) =>
		ExcelHelper.Export(await List(Filter(db.Products, search, categoryIds, from, to), null, Guid.Empty, null, null, fromPrice, toPrice)
			.Select(p => new { ProductId = p.Id, p.Name, p.Price, PlanPrice = (double?)null }).ToListAsync(), "ProductPlanGuide");

	/// <summary>
	/// Lists only products priced in the plan; the plan-price bounds go to List as effective-price
	/// bounds, and the original-price bounds are then applied to the list price.
	/// </summary>
	public static IQueryable<ProductDto> PlanProducts(AppDbContext db, Guid planId, string? search, IEnumerable<Guid>? categoryIds, double? fromOriginalPrice,
		double? toOriginalPrice, double? fromPlanPrice, double? toPlanPrice, DateTime? from, DateTime? to, ProductSort? productSort = null, bool? isAsc = null) =>
		List(Filter(db.Products.Where(p => p.PlanProducts.Any(pp => pp.PlanId == planId)), search, categoryIds, from, to), planId, Guid.Empty,
				productSort, isAsc, fromPlanPrice, toPlanPrice)
			.Where(d => fromOriginalPrice == null || d.Price >= fromOriginalPrice)
			.Where(d => toOriginalPrice == null || d.Price <= toOriginalPrice);

	/// <summary>
	/// Uses the same columns as the plan guide, now with the current plan prices, so the file can
	/// be edited and imported back.
	/// </summary>
	public async Task<(FileDto file, MemoryStream stream)> ExportProductPlanFileByPlanIdAsync(Guid planId, string? search, IEnumerable<Guid>? categoryIds,
		double? fromOriginalPrice, double? toOriginalPrice, double? fromPlanPrice, double? toPlanPrice, DateTime? from, DateTime? to) =>
		ExcelHelper.Export(await PlanProducts(db, planId, search, categoryIds, fromOriginalPrice, toOriginalPrice, fromPlanPrice, toPlanPrice, from, to)
			.Select(p => new { ProductId = p.Id, p.Name, p.Price, p.PlanPrice }).ToListAsync(), "ProductPlan");

	public Task<(FileDto file, MemoryStream stream)> ExportProductItemAsync(Guid productExpireId) => ExportItemsAsync(i => i.ProductExpireDateId == productExpireId);

	public Task<(FileDto file, MemoryStream stream)> ExportAllProductItemAsync(Guid productId) => ExportItemsAsync(i => i.ProductExpireDate!.ProductId == productId);

	private async Task<(FileDto file, MemoryStream stream)> ExportItemsAsync(Expression<Func<ProductItem, bool>> filter) =>
		ExcelHelper.Export(await db.ProductItems.Where(filter).OrderBy(i => i.ProductExpireDate!.ExpireDate)
			.Select(i => new { i.Code, i.ProductExpireDate!.ExpireDate, Sold = i.OrderItemId != null }).ToListAsync(), "ProductItems");
}
