/*
 * The contract for category management: add, update, guarded removal, paged admin and website
 * lists with name search, single fetch, and an Excel export returning file metadata with its
 * stream.
 */
using ObroVo_DTO.Category;

namespace ObroVo_Repositories.Category;

public interface ICategoryRepository
{
	Task AddAsync(AddCategoryDto formDto);
	Task UpdateAsync(UpdateCategoryDto formDto);
	Task RemoveAsync(Guid id);
	Task<CommonResponseDto<List<CategoryDto>>> GetAllAsync(int pageSize, int pageNum, string? search);
	Task<CommonResponseDto<List<CategoryDto>>> GetAllForWebsiteAsync(int pageSize, int pageNum, string? search);
	Task<CommonResponseDto<CategoryDto>> GetAsync(Guid id);
	Task<(FileDto file, MemoryStream stream)> ExportToExcelAsync(string? search);
}
