/*
 * Fills the dashboard statistics with seven counts and one sum. Each is a separate query on the
 * same context, awaited in turn, because one context cannot run two queries at once.
 */
using ObroVo_DTO.Settings;

namespace ObroVo_Repositories.Settings;

public class SettingsRepo(AppDbContext db) : ISettingsRepo
{
	/// <summary>
	/// Waiting counts only clients, never staff. Total sales sums only accepted orders, so pending
	/// and rejected orders add nothing to it.
	/// </summary>
	public async Task<CommonResponseDto<StatisticsDto>> GetStatisticsAsync() => new()
	{
		Data = new StatisticsDto
		{
			NormalUsersCount = await db.Users.CountAsync(u => u.UserType == UserRoleType.NormalUser),
			CompaniesCount = await db.Users.CountAsync(u => u.UserType == UserRoleType.Company),
			WaitingCount = await db.Users.CountAsync(u => (u.UserType == UserRoleType.NormalUser || u.UserType == UserRoleType.Company) && u.AccountStatus == AccountStatus.Waiting),
			EmployeesCount = await db.Users.CountAsync(u => u.UserType == UserRoleType.Employee),
			ProductsCount = await db.Products.CountAsync(),
			OrdersCount = await db.Orders.CountAsync(),
			PendingOrdersCount = await db.Orders.CountAsync(o => o.Status == OrderStatus.Pending),
			TotalSales = await db.Orders.Where(o => o.Status == OrderStatus.Accepted).SumAsync(o => o.TotalPrice)
		}
	};
}
