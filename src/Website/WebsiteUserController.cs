/*
 * Groups user-facing account endpoints: reading the current company or normal-user profile through
 * the user repository, and password change, password reset, email confirmation and token refresh
 * through the authentication repository. Reset and confirmation each have a request action that
 * takes only an email and a completing action that takes the email plus a token.
 */
using ObroVo_DTO.Auth;
using ObroVo_DTO.Users;
using ObroVo_Repositories.Authentication;
using ObroVo_Repositories.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Website
{
	/// <summary>
	/// Only the actions marked AllowAnonymous opt out of authentication; the two profile reads and
	/// ChangePassword carry no such marker.
	/// </summary>
	[Route("api/[controller]/[action]")]
	[ApiController]
	public class WebsiteUserController : ControllerBase
	{
		private readonly IUserRepository userRepository;
		private readonly IAuthenticationRepository authenticationRepository;

		public WebsiteUserController(IUserRepository userRepository, IAuthenticationRepository authenticationRepository)
		{
			this.userRepository = userRepository;
			this.authenticationRepository = authenticationRepository;
		}

		[HttpGet]
		public async Task<IActionResult> GetCurrentCompany()
		{
			var result = await userRepository.GetCurrentCompany();

			return Ok(result);
		}

		[HttpGet]
		public async Task<IActionResult> GetCurrentNormalUser()
		{
			var result = await userRepository.GetCurrentNormalUser();

			return Ok(result);
		}

		[HttpPost]
		public async Task<IActionResult> ChangePassword(ResetPasswordDto formDto)
		{
			await authenticationRepository.ChangePasswordAsync(formDto);

			return Ok();
		}

		[HttpPost]
		[AllowAnonymous]
		public async Task<IActionResult> RequestResetPassword(string email)
		{
			await authenticationRepository.RequestResetPasswordAsync(email);

			return Ok();
		}

		[HttpPut]
		[AllowAnonymous]
		public async Task<IActionResult> ResetPassword(string email, string token, string newPassword)
		{
			await authenticationRepository.ResetPasswordAsync(email, token, newPassword);

			return Ok();
		}

		[HttpPost]
		[AllowAnonymous]
		public async Task<IActionResult> RequestConfirmEmail(string email)
		{
			await authenticationRepository.RequestConfirmEmailAsync(email);

			return Ok();
		}

		[HttpPut]
		[AllowAnonymous]
		public async Task<IActionResult> ConfirmEmail(string email, string token)
		{
			await authenticationRepository.ConfirmEmailAsync(email, token);

			return Ok();
		}

		[HttpPost]
		[AllowAnonymous]
		public async Task<IActionResult> RefreshToken(string OldToken)
		{
			// The old token comes from the query key OldToken, and the repository's new token is
			// returned as the 200 body.
			var newToken = await authenticationRepository.RefreshToken(OldToken);

			return Ok(newToken);
		}
	}
}
