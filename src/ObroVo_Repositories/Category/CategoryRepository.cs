/*
 * Manages categories: add, update, remove, listing and export. All lists share Filter, which
 * matches the name when a search is given and sorts newest first. They project through ToDto, so
 * ProductsCount is counted inside the query. The website list keeps only categories that have
 * products.
 */
using ObroVo_DTO.Category;

namespace ObroVo_Repositories.Category;

public class CategoryRepository(AppDbContext db, IWebHostEnvironment environment, IStringLocalizer<SharedResource> localizer) : ICategoryRepository
{
	/// <summary>
	/// This is an expression rather than a delegate, so EF translates Products.Count into SQL.
	/// </summary>
	private static readonly Expression<Func<ObroVo_Models.Category, CategoryDto>> ToDto = c => new CategoryDto
	{
		Id = c.Id, Name = c.Name, Image = c.Image, ProductsCount = c.Products.Count
	};

	public async Task AddAsync(AddCategoryDto formDto)
	{
		db.Categories.Add(new() { Name = formDto.Name, Image = await formDto.Image.SaveFileAsync(environment.WebRootPath) });
		await db.SaveChangesAsync();
	}

	public async Task UpdateAsync(UpdateCategoryDto formDto)
	{
		var category = await FindAsync(formDto.Id);
		category.Name = formDto.Name;
		// With no new image, the stored path is kept.
		category.Image = await formDto.Image.SaveFileAsync(environment.WebRootPath) ?? category.Image;
		await db.SaveChangesAsync();
	}

	public async Task RemoveAsync(Guid id)
	{
		var category = await FindAsync(id);
		// A category that still has products cannot be removed. The lookup runs first, so a
		// missing id reports NotFound rather than InvalidInput.
		if (await db.Products.AnyAsync(p => p.CategoryId == id)) throw new ValidException(localizer[ErrorMessages.InvalidInput]);
		db.Categories.Remove(category);
		await db.SaveChangesAsync();
	}

	private async Task<ObroVo_Models.Category> FindAsync(Guid id) =>
		await db.Categories.FindAsync(id) ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);

	public async Task<CommonResponseDto<List<CategoryDto>>> GetAllAsync(int pageSize, int pageNum, string? search) =>
		new() { Data = await Filter(search).Page(pageSize, pageNum).Select(ToDto).ToListAsync() };

	public async Task<CommonResponseDto<List<CategoryDto>>> GetAllForWebsiteAsync(int pageSize, int pageNum, string? search) =>
		new() { Data = await Filter(search).Where(c => c.Products.Any()).Page(pageSize, pageNum).Select(ToDto).ToListAsync() };

	private IQueryable<ObroVo_Models.Category> Filter(string? search) =>
		db.Categories.Where(c => string.IsNullOrEmpty(search) || c.Name.Contains(search)).OrderByDescending(c => c.CreationDate);

	public async Task<CommonResponseDto<CategoryDto>> GetAsync(Guid id) => new()
	{
		Data = await db.Categories.Where(c => c.Id == id).Select(ToDto).FirstOrDefaultAsync() ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])
	};

	public async Task<(FileDto file, MemoryStream stream)> ExportToExcelAsync(string? search) =>
		ExcelHelper.Export(await Filter(search).Select(ToDto).ToListAsync(), "Categories");
}
