/*
 * Holds eight figures for a statistics view: seven counts, such as users, orders and pending
 * orders, and a TotalSales sum.
 */
namespace ObroVo_DTO.Settings;

public class StatisticsDto
{
	public int NormalUsersCount { get; set; }
	public int CompaniesCount { get; set; }
	public int WaitingCount { get; set; }
	public int EmployeesCount { get; set; }
	public int ProductsCount { get; set; }
	public int OrdersCount { get; set; }
	public int PendingOrdersCount { get; set; }
	public double TotalSales { get; set; }
}
