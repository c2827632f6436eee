/*
 * Shapes for user sign-up, log-in and viewing. Normal users give a full name and companies a
 * company name, and both may attach a Document file that is stored and returned as a path in
 * UserDto.Document. The resubmit methods reuse the same two forms. UserDto is projected by
 * UserRepository.ToDto, and LogInUser sets its Token.
 */
namespace ObroVo_DTO.Users;

public class SuperAdminFormDto
{
	public string Email { get; set; } = "";
	public string Password { get; set; } = "";
	public string FullName { get; set; } = "";
}

public class NormalUserFormDto
{
	public string Email { get; set; } = "";
	public string Password { get; set; } = "";
	public string FullName { get; set; } = "";
	public string PhoneNumber { get; set; } = "";
	public IFormFile? Document { get; set; }
}

public class CompanyFormDto
{
	public string Email { get; set; } = "";
	public string Password { get; set; } = "";
	public string CompanyName { get; set; } = "";
	public string PhoneNumber { get; set; } = "";
	public IFormFile? Document { get; set; }
}

public class LogInFormDto
{
	public string Email { get; set; } = "";
	public string Password { get; set; } = "";
}

public class UserDto
{
	public Guid Id { get; set; }
	public string? Email { get; set; }
	public string? FullName { get; set; }
	public string? CompanyName { get; set; }
	public string? PhoneNumber { get; set; }
	public UserRoleType UserType { get; set; }
	public AccountStatus AccountStatus { get; set; }
	public string? RejectReason { get; set; }
	public string? Document { get; set; }
	public string? PlanName { get; set; }
	public double Balance { get; set; }
	public double TotalPurchase { get; set; }
	public DateTime CreationDate { get; set; }
	public string? Token { get; set; }
}
