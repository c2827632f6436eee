/*
 * The contract for account sign-up, sign-in sessions, the password and e-mail token flows, and two
 * status checks. AuthenticationRepository implements it with UserManager and AppDbContext.
 */
using ObroVo_DTO.Auth;

namespace ObroVo_Repositories.Authentication;

public interface IAuthenticationRepository
{
	Task<IdentityResult> SignUpSuperAdmin(SuperAdminFormDto formDto);
	Task<IdentityResult> SignUpNormalUser(NormalUserFormDto formDto);
	Task<IdentityResult> SignUpCompany(CompanyFormDto formDto);
	Task<UserDto> LogInUser(LogInFormDto formDto);
	Task LogOutAsync();
	Task ResetAllSessionAsync(string email, string password);
	Task ReSubmitNormalUserAsync(NormalUserFormDto formDto);
	Task ReSubmitCompanyAsync(CompanyFormDto formDto);
	Task ChangePasswordAsync(ResetPasswordDto formDto);
	Task RequestResetPasswordAsync(string email);
	Task ResetPasswordAsync(string email, string token, string newPassword);
	Task RequestConfirmEmailAsync(string email);
	Task ConfirmEmailAsync(string email, string token);
	/// <summary>
	/// Issues a fresh token from an old token's claims, keeping its session id.
	/// </summary>
	Task<string> RefreshToken(string oldToken);
	Task<bool> CheckIfUserActiveAsync(Guid userId);
	Task<bool> CheckIfUserSignInAsync(Guid sessionId);
}
