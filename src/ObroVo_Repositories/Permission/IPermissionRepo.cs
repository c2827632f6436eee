/*
 * Declares dashboard sign-in for staff, management of employee accounts and their role
 * assignments, and CRUD for roles that carry a set of Has flags.
 */
using ObroVo_DTO.Employee;
using ObroVo_DTO.Permission;

namespace ObroVo_Repositories.Permission;

public interface IPermissionRepo
{
	/// <summary>
	/// Throws when the captcha, the credentials or the active check fails; on success the returned
	/// employee carries a token.
	/// </summary>
	Task<EmployeeDto> SignInIntoDashboardAsync(string email, string password, string reCaptchaResponse);
	Task AddEmployeeAsync(EmployeeFormDto formDto);
	Task UpdateEmployeeAsync(EmployeeFormDto formDto);
	Task RemoveEmployeeAsync(Guid employeeId);
	Task<CommonResponseDto<List<EmployeeDto>>> GetAllEmployeeAsync(int pageSize, int pageNum, EmployeeSort? employeeSort, bool? isAsc, string? search, bool? isActive, List<Guid>? roleIds);
	Task<CommonResponseDto<EmployeeDto>> GetEmployeeAsync(Guid id);
	Task<(FileDto file, MemoryStream stream)> ExportEmployeeToExcelAsync(string? search, bool? isActive, List<Guid>? roleIds);
	Task AddAsync(RoleFormDto formDto);
	Task UpdateAsync(RoleFormDto formDto, Guid id);
	Task RemoveAsync(Guid id);
	Task<CommonResponseDto<List<RoleDto>>> GetAllAsync(string? search);
	Task<CommonResponseDto<RoleDto>> GetAsync(Guid id);
	/// <summary>
	/// Replaces the employee's whole role set with the given ids.
	/// </summary>
	Task ChangeEmployeeRoleAsync(Guid userId, List<Guid> roleIds);
	/// <summary>
	/// A null userId means the signed-in user.
	/// </summary>
	Task<CommonResponseDto<List<RoleDto>>> GetEmployeeRoleAsync(Guid? userId = null);
	Task<CommonResponseDto<EmployeeDto>> GetCurrentUserInfoAsync();
	Task<bool> CheckIfEmployeeActiveAsync(Guid userId);
}
