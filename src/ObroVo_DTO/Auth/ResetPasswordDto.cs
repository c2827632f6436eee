/*
 * Carries the caller's current and new password for ChangePasswordAsync.
 */
namespace ObroVo_DTO.Auth;

public class ResetPasswordDto
{
	public string OldPassword { get; set; } = "";
	public string NewPassword { get; set; } = "";
}
