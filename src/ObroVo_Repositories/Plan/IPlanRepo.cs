/*
 * Declares plan management: plan CRUD with an optional price import, listing a plan's users and
 * products, moving users onto a plan, editing or removing single plan prices, and export.
 */
using ObroVo_DTO.Plan;

namespace ObroVo_Repositories.Plan;

public interface IPlanRepo
{
	Task AddAsync(PlanFormDto formDto);
	Task UpdateAsync(PlanFormDto formDto);
	Task RemoveAsync(Guid id);
	Task<CommonResponseDto<List<PlanDto>>> GetAllAsync(string? search, PlanSort? planSort, bool? isAsc, int pageSize, int pageNum);
	Task<CommonResponseDto<PlanDto>> GetAsync(Guid id);
	Task<CommonResponseDto<List<UserDto>>> GetPlanUserAsync(int pageSize, int pageNum, Guid planId, string? search, NormalUserSort? normalUserSort, bool? isAsc);
	Task<CommonResponseDto<List<ProductDto>>> GetPlanProductAsync(int pageSize, int pageNum, Guid planId, string? search, ProductSort? productSort, bool? isAsc, double? fromOriginalPrice, double? toOriginalPrice, double? fromPlanPrice, double? toPlanPrice, DateTime? from, DateTime? to, List<Guid>? categoryIds);
	/// <summary>
	/// force decides whether users already on another plan may be moved.
	/// </summary>
	Task AddPlanUsersAsync(Guid planId, List<Guid> userIds, bool force);
	Task UpdateProductPlanPriceAsync(Guid id, double price);
	/// <summary>
	/// Takes a user id and clears that user's plan.
	/// </summary>
	Task RemoveUserPlanAsync(Guid id);
	Task RemoveProductPlanAsync(Guid id);
	Task<(FileDto file, MemoryStream stream)> ExportToExcelAsync(string? search);
}
