/*
 * The order contract for clients and staff. It covers placing and cancelling orders, staff
 * accepting or rejecting them, filtered listing and export, and item details with or without
 * codes. It also covers a per-order code export guarded by a mailed password, a yearly sales log,
 * and top buyers by accepted spending.
 */
using ObroVo_DTO.Log;
using ObroVo_DTO.Order;

namespace ObroVo_Repositories.Order;

public interface IOrderRepository
{
	Task<Guid> AddAsync(List<AddOrderFormDto> orderDto);
	Task RemoveAsync(Guid orderId);
	Task ResponseOnOrderAsync(Guid orderId, OrderStatus status, string? note);
	/// <summary>
	/// forClient limits the results to the caller and overrides userId.
	/// </summary>
	Task<CommonResponseDto<List<OrderDto>>> GetAllAsync(OrderStatus? orderStatus, int pageSize, int pageNum, string? search, bool forClient, OrderSort? orderSort,
		bool? isAsc, DateTime? from, DateTime? to, double? fromTotalPrice, double? toTotalPrice = null, Guid? userId = null);
	Task<CommonResponseDto<List<OrderDetailsDto>>> GetDetailsAsync(Guid orderId);
	Task<CommonResponseDto<List<OrderDetailsDto>>> GetDetailsForWebsiteAsync(Guid orderId);
	Task<(FileDto file, MemoryStream stream)> ExportOrderToExcelFileAsync(Guid orderId, string? password);
	Task ResendOrderPasswordAsync(Guid orderId);
	Task<(FileDto file, MemoryStream stream)> ExportToExcelAsync(OrderStatus? orderStatus, string? search, DateTime? from, DateTime? to, double? fromTotalPrice, double? toTotalPrice, Guid? userId);
	Task<CommonResponseDto<List<OrderLogDto>>> GetLogByYearAsync(int year, string? search, int pageSize, int pageNum, Guid? categoryId, OrderLogSort orderLogSort, bool isAsc);
	Task<CommonResponseDto<List<UserDto>>> GetMostUserBuyAsync(int pageSize, int pageNum);
}
