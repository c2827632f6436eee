/*
 * Serves client accounts, meaning normal users and companies, to the clients themselves and to the
 * dashboard. Every read projects through ToDto inside the query, so the database computes balances
 * and totals. Single reads go through GetAsync, and list reads build a query with Filter and hand
 * it to PageAsync. Status changes go through SetStatusAsync, which saves the new status and a
 * notification together. Staff accounts are never returned or changed here.
 */
namespace ObroVo_Repositories.Users;

public class UserRepository(AppDbContext db, IHttpContextAccessor accessor, IStringLocalizer<SharedResource> localizer) : IUserRepository
{
	// The one mapping of a client to its view; the balance is accepted transfers less pending and accepted orders.
	public static readonly Expression<Func<User, UserDto>> ToDto = u => new UserDto
	{
		Id = u.Id,
		Email = u.Email,
		FullName = u.FullName,
		CompanyName = u.CompanyName,
		PhoneNumber = u.PhoneNumber,
		UserType = u.UserType,
		AccountStatus = u.AccountStatus,
		RejectReason = u.RejectReason,
		Document = u.Document,
		PlanName = u.Plan!.Name,
		Balance = u.BankTransactions.Where(t => t.Status == BankTransactionStatus.Accepted).Sum(t => t.Value)
				  - u.Orders.Where(o => o.Status != OrderStatus.Rejected).Sum(o => o.TotalPrice),
		TotalPurchase = u.Orders.Where(o => o.Status == OrderStatus.Accepted).Sum(o => o.TotalPrice),
		CreationDate = u.CreationDate
	};

	/// <summary>
	/// The id comes from the caller's name-identifier claim, or Guid.Empty when there is none.
	/// Because the type is checked, a normal user calling this gets NotFound instead of its own
	/// data.
	/// </summary>
	public Task<CommonResponseDto<UserDto>> GetCurrentCompany() => GetAsync(accessor.GetUserId(), UserRoleType.Company);

	public Task<CommonResponseDto<UserDto>> GetCurrentNormalUser() => GetAsync(accessor.GetUserId(), UserRoleType.NormalUser);

	public Task<CommonResponseDto<UserDto>> GetCompany(Guid id) => GetAsync(id, UserRoleType.Company);

	public Task<CommonResponseDto<UserDto>> GetNormalUser(Guid id) => GetAsync(id, UserRoleType.NormalUser);

	/// <summary>
	/// Matches id and type together. Asking for a company by a normal user's id, or the reverse,
	/// ends in NotFound just like an unknown id.
	/// </summary>
	private async Task<CommonResponseDto<UserDto>> GetAsync(Guid id, UserRoleType type) => new()
	{
		Data = await db.Users.Where(u => u.Id == id && u.UserType == type).Select(ToDto).FirstOrDefaultAsync()
			   ?? throw new NotFoundException(localizer[ErrorMessages.NotFound])
	};

	public Task<CommonResponseDto<List<UserDto>>> GetAllCompanies(int pageSize, int pageNum, string? search, CompanySort? companySort, bool? isAsc,
		List<AccountStatus> accountStatuses, DateTime? from, DateTime? to) =>
		PageAsync(Filter(UserRoleType.Company, search, accountStatuses, from, to), companySort == CompanySort.Name, isAsc, pageSize, pageNum);

	public Task<CommonResponseDto<List<UserDto>>> GetAllNormalUsers(int pageSize, int pageNum, string? search, NormalUserSort? normalUserSort, bool? isAsc,
		List<AccountStatus> accountStatuses, DateTime? from, DateTime? to) =>
		PageAsync(Filter(UserRoleType.NormalUser, search, accountStatuses, from, to), normalUserSort == NormalUserSort.Name, isAsc, pageSize, pageNum);

	/// <summary>
	/// With no type, Filter takes both client kinds and every status passes. Since byName is false
	/// and isAsc is null, the list comes newest first.
	/// </summary>
	public Task<CommonResponseDto<List<UserDto>>> GetAllUsers(string? search, int pageSize, int pageNum) =>
		PageAsync(Filter(null, search, [], null, null), false, null, pageSize, pageNum);

	public Task<CommonResponseDto<List<UserDto>>> GetCompanyWaitingBoard(int pageSize, int pageNum, string? search, CompanySort? companySort, bool? isAsc, DateTime? from, DateTime? to) =>
		PageAsync(Filter(UserRoleType.Company, search, [AccountStatus.Waiting], from, to), companySort == CompanySort.Name, isAsc, pageSize, pageNum);

	public Task<CommonResponseDto<List<UserDto>>> GetNormalUserWaitingBoard(int pageSize, int pageNum, string? search, NormalUserSort? normalUserSort, bool? isAsc, DateTime? from, DateTime? to) =>
		PageAsync(Filter(UserRoleType.NormalUser, search, [AccountStatus.Waiting], from, to), normalUserSort == NormalUserSort.Name, isAsc, pageSize, pageNum);

	/// <summary>
	/// Each condition is skipped when its input is null or empty; for example, from set and to null
	/// keeps everyone created on or after from. Search matches a substring of the full name,
	/// company name, e-mail or phone.
	/// </summary>
	private IQueryable<User> Filter(UserRoleType? type, string? search, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to) =>
		db.Users.Where(u => type == null ? u.UserType == UserRoleType.NormalUser || u.UserType == UserRoleType.Company : u.UserType == type)
			.Where(u => accountStatuses.Count == 0 || accountStatuses.Contains(u.AccountStatus))
			.Where(u => from == null || u.CreationDate >= from)
			.Where(u => to == null || u.CreationDate <= to)
			.Where(u => string.IsNullOrEmpty(search) || u.FullName!.Contains(search) || u.CompanyName!.Contains(search)
						|| u.Email!.Contains(search) || u.PhoneNumber!.Contains(search));

	public static async Task<CommonResponseDto<List<UserDto>>> PageAsync(IQueryable<User> users, bool byName, bool? isAsc, int pageSize, int pageNum)
	{
		// Any sort other than Name orders by creation date. Name sort uses the full name and falls
		// back to the company name. A null isAsc sorts descending.
		users = byName ? users.SortBy(u => u.FullName ?? u.CompanyName, isAsc) : users.SortBy(u => u.CreationDate, isAsc);
		// Paging runs before the projection, so only one page of rows gets its balance and totals
		// computed. For example, pageSize 10 and pageNum 2 return rows 21 to 30.
		return new() { Data = await users.Page(pageSize, pageNum).Select(ToDto).ToListAsync() };
	}

	public Task ActiveUser(Guid id) => SetStatusAsync(id, AccountStatus.Accepted, null);

	public Task RejectUser(Guid id, string message) => SetStatusAsync(id, AccountStatus.Rejected, message);

	public Task DeActiveUserAsync(Guid id) => SetStatusAsync(id, AccountStatus.DeActive, null);

	/// <summary>
	/// Only clients can be changed; a staff id gives NotFound. The reason is written for every
	/// status, so accepting or deactivating a client clears an earlier reject reason.
	/// </summary>
	private async Task SetStatusAsync(Guid id, AccountStatus status, string? reason)
	{
		var user = await db.Users.FirstOrDefaultAsync(u => u.Id == id && (u.UserType == UserRoleType.NormalUser || u.UserType == UserRoleType.Company))
				   ?? throw new NotFoundException(localizer[ErrorMessages.NotFound]);
		user.AccountStatus = status;
		user.RejectReason = reason;
		// The notification uses the enum name, for example title "Account Rejected" and body "Your
		// account is Rejected. Bad document". It is saved in the same SaveChangesAsync as the
		// status.
		db.Notifications.Add(new() { UserId = id, Title = $"Account {status}", Body = $"Your account is {status}. {reason}" });
		await db.SaveChangesAsync();
	}

	/// <summary>
	/// Applies the same filters as the listing but with no paging, newest first.
	/// </summary>
	public async Task<(FileDto file, MemoryStream stream)> ExportNormalUsersToExcelAsync(string? search, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to) =>
		ExcelHelper.Export(await Filter(UserRoleType.NormalUser, search, accountStatuses, from, to).OrderByDescending(u => u.CreationDate).Select(ToDto).ToListAsync(), "NormalUsers");

	public async Task<(FileDto file, MemoryStream stream)> ExportCompaniesToExcelAsync(string? search, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to) =>
		ExcelHelper.Export(await Filter(UserRoleType.Company, search, accountStatuses, from, to).OrderByDescending(u => u.CreationDate).Select(ToDto).ToListAsync(), "Companies");
}
