/*
 * Contract for the client side of user management: reading one company or normal user, listing
 * them with filters, sort and zero-based paging, moving an account between statuses, and exporting
 * filtered lists as a spreadsheet. Each export returns the workbook stream together with its file
 * name and content type.
 */
namespace ObroVo_Repositories.Users;

public interface IUserRepository
{
	Task<CommonResponseDto<UserDto>> GetCurrentCompany();
	Task<CommonResponseDto<UserDto>> GetCurrentNormalUser();
	/// <summary>
	/// An empty status list means no status filter, and a null date leaves that end of the
	/// creation-date range open.
	/// </summary>
	Task<CommonResponseDto<List<UserDto>>> GetAllCompanies(int pageSize, int pageNum, string? search, CompanySort? companySort, bool? isAsc, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to);
	Task<CommonResponseDto<List<UserDto>>> GetAllNormalUsers(int pageSize, int pageNum, string? search, NormalUserSort? normalUserSort, bool? isAsc, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to);
	Task<CommonResponseDto<List<UserDto>>> GetAllUsers(string? search, int pageSize, int pageNum);
	Task<CommonResponseDto<List<UserDto>>> GetCompanyWaitingBoard(int pageSize, int pageNum, string? search, CompanySort? companySort, bool? isAsc, DateTime? from, DateTime? to);
	Task<CommonResponseDto<List<UserDto>>> GetNormalUserWaitingBoard(int pageSize, int pageNum, string? search, NormalUserSort? normalUserSort, bool? isAsc, DateTime? from, DateTime? to);
	Task<CommonResponseDto<UserDto>> GetCompany(Guid id);
	Task<CommonResponseDto<UserDto>> GetNormalUser(Guid id);
	Task ActiveUser(Guid id);
	Task RejectUser(Guid id, string message);
	Task DeActiveUserAsync(Guid id);
	Task<(FileDto file, MemoryStream stream)> ExportNormalUsersToExcelAsync(string? search, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to);
	Task<(FileDto file, MemoryStream stream)> ExportCompaniesToExcelAsync(string? search, List<AccountStatus> accountStatuses, DateTime? from, DateTime? to);
}
