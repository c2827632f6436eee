/*
 * Employee form and view shapes. The form has a nullable Id and Password and picks roles by id.
 * The view carries full RoleDto entries, the user type and an optional token.
 */
using ObroVo_DTO.Permission;

namespace ObroVo_DTO.Employee;

public class EmployeeFormDto
{
	public Guid? Id { get; set; }
	public string Email { get; set; } = "";
	public string? Password { get; set; }
	public string FullName { get; set; } = "";
	public string PhoneNumber { get; set; } = "";
	public bool IsActive { get; set; }
	public List<Guid> RoleIds { get; set; } = [];
}

public class EmployeeDto
{
	public Guid Id { get; set; }
	public string? Email { get; set; }
	public string? FullName { get; set; }
	public string? PhoneNumber { get; set; }
	public bool IsActive { get; set; }
	public UserRoleType UserType { get; set; }
	public List<RoleDto> Roles { get; set; } = [];
	public string? Token { get; set; }
}
