/*
 * Manages plans, which group users and hold per-product prices through PlanProduct rows. Creating
 * or updating a plan runs FillAsync, which sets the name and imports prices from an optional
 * spreadsheet before a single save. Users point at a plan through their PlanId. Product listings
 * and user paging reuse static helpers from the product and user repositories.
 */
using System.Globalization;
using ObroVo_DTO.Plan;

namespace ObroVo_Repositories.Plan;

public class PlanRepo(AppDbContext db, IStringLocalizer<SharedResource> localizer) : IPlanRepo
{
	private static readonly Expression<Func<ObroVo_Models.Plan, PlanDto>> ToDto = p => new PlanDto
	{
		Id = p.Id, Name = p.Name, UsersCount = p.Users.Count, ProductsCount = p.PlanProducts.Count, CreationDate = p.CreationDate
	};

	/// <summary>
	/// The new plan is only tracked here; FillAsync saves it.
	/// </summary>
	public Task AddAsync(PlanFormDto formDto) => FillAsync(db.Plans.Add(new()).Entity, formDto);

	public async Task UpdateAsync(PlanFormDto formDto) => await FillAsync(await FindAsync(formDto.Id ?? Guid.Empty), formDto);

	private async Task FillAsync(ObroVo_Models.Plan plan, PlanFormDto formDto)
	{
		plan.Name = formDto.Name;
		// Rows with a blank PlanPrice are skipped, so a guide file can be filled in for just some
		// products.
		foreach (var row in formDto.File == null ? [] : ExcelHelper.Read(formDto.File).Where(r => !string.IsNullOrEmpty(r.GetValueOrDefault("PlanPrice"))))
		{
			// One bad row aborts the whole import before the save: the id must parse and name an
			// existing product, and the price must parse with invariant culture, so "12.5" means
			// 12.5 on any server.
			if (!Guid.TryParse(row.GetValueOrDefault("ProductId"), out var productId) || !await db.Products.AnyAsync(p => p.Id == productId)
				|| !double.TryParse(row["PlanPrice"], CultureInfo.InvariantCulture, out var price))
				throw new ValidException(localizer[ErrorMessages.InvalidInput]);
			// Existing prices are updated in place, which relies on FindAsync loading
			// PlanProducts; a product listed twice ends with the later row's price, and products
			// missing from the file keep their current price.
			var planProduct = plan.PlanProducts.FirstOrDefault(pp => pp.ProductId == productId);
			if (planProduct == null) plan.PlanProducts.Add(planProduct = new PlanProduct { ProductId = productId });
			planProduct.Price = price;
		}
		await db.SaveChangesAsync();
	}

	private async Task<ObroVo_Models.Plan> FindAsync(Guid id) =>
		await db.Plans.Include(p => p.PlanProducts).FirstOrDefaultAsync(p => p.Id == id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task RemoveAsync(Guid id)
	{
		db.Plans.Remove(await FindAsync(id));
		await db.SaveChangesAsync();
	}

	private IQueryable<ObroVo_Models.Plan> Filter(string? search) => db.Plans.Where(p => string.IsNullOrEmpty(search) || p.Name.Contains(search));

	public async Task<CommonResponseDto<List<PlanDto>>> GetAllAsync(string? search, PlanSort? planSort, bool? isAsc, int pageSize, int pageNum) => new()
	{
		Data = await (planSort == PlanSort.Name ? Filter(search).SortBy(p => p.Name, isAsc) : Filter(search).SortBy(p => p.CreationDate, isAsc))
			.Page(pageSize, pageNum).Select(ToDto).ToListAsync()
	};

	public async Task<CommonResponseDto<PlanDto>> GetAsync(Guid id) => new()
	{
		Data = await db.Plans.Where(p => p.Id == id).Select(ToDto).FirstOrDefaultAsync() ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])
	};

	public Task<CommonResponseDto<List<UserDto>>> GetPlanUserAsync(int pageSize, int pageNum, Guid planId, string? search, NormalUserSort? normalUserSort, bool? isAsc) =>
		UserRepository.PageAsync(db.Users.Where(u => u.PlanId == planId)
				.Where(u => string.IsNullOrEmpty(search) || u.FullName!.Contains(search) || u.CompanyName!.Contains(search) || u.Email!.Contains(search)),
			normalUserSort == NormalUserSort.Name, isAsc, pageSize, pageNum);

	public async Task<CommonResponseDto<List<ProductDto>>> GetPlanProductAsync(int pageSize, int pageNum, Guid planId, string? search, ProductSort? productSort,
		bool? isAsc, double? fromOriginalPrice, double? toOriginalPrice, double? fromPlanPrice, double? toPlanPrice, DateTime? from, DateTime? to, List<Guid>? categoryIds) =>
		new()
		{
			Data = await ProductRepository.PlanProducts(db, planId, search, categoryIds, fromOriginalPrice, toOriginalPrice, fromPlanPrice, toPlanPrice, from, to,
				productSort, isAsc).Page(pageSize, pageNum).ToListAsync()
		};

	public async Task AddPlanUsersAsync(Guid planId, List<Guid> userIds, bool force)
	{
		// Only checks that the plan exists.
		await FindAsync(planId);
		// Ids of missing users or of other user types are ignored.
		var users = await db.Users.Where(u => userIds.Contains(u.Id) && (u.UserType == UserRoleType.NormalUser || u.UserType == UserRoleType.Company)).ToListAsync();
		// Without force, one user already on a different plan rejects the whole call and nothing
		// changes; users already on this plan pass.
		if (!force && users.Any(u => u.PlanId != null && u.PlanId != planId)) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		users.ForEach(u => u.PlanId = planId);
		await db.SaveChangesAsync();
	}

	public async Task UpdateProductPlanPriceAsync(Guid id, double price)
	{
		(await FindPlanProductAsync(id)).Price = price;
		await db.SaveChangesAsync();
	}

	public async Task RemoveProductPlanAsync(Guid id)
	{
		db.PlanProducts.Remove(await FindPlanProductAsync(id));
		await db.SaveChangesAsync();
	}

	private async Task<PlanProduct> FindPlanProductAsync(Guid id) =>
		await db.PlanProducts.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task RemoveUserPlanAsync(Guid id)
	{
		(await db.Users.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])).PlanId = null;
		await db.SaveChangesAsync();
	}

	public async Task<(FileDto file, MemoryStream stream)> ExportToExcelAsync(string? search) =>
		ExcelHelper.Export(await Filter(search).OrderByDescending(p => p.CreationDate).Select(ToDto).ToListAsync(), "Plans");
}
