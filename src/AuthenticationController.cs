/*
 * Exposes account sign-up, log-in, log-out, session reset and resubmission as HTTP endpoints, each
 * action handing its bound form straight to the injected authentication repository and turning the
 * outcome into a status code. The three sign-up actions branch on the result's Succeeded flag,
 * while the other actions answer 200 once the awaited repository call returns. The controller
 * keeps no state of its own beyond that repository.
 */
using ObroVo_DTO.Users;
using ObroVo_Repositories.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;

namespace SelviVo.Controllers
{
    [Route("api/[controller]/[action]")]
    [ApiController]

    [AllowAnonymous]
    public class AuthenticationController : ControllerBase
    {
        private readonly IAuthenticationRepository repo;

		public AuthenticationController(IAuthenticationRepository repo)
        {
            this.repo = repo;
        }

        [HttpPost]
        public async Task<IActionResult> SignUpSuperAdmin(SuperAdminFormDto formDto)
        {
            var result = await repo.SignUpSuperAdmin(formDto);

            // A failed result is sent back whole as the 400 body so the client can see why; on
            // success the body is empty.
            return result.Succeeded ? StatusCode(StatusCodes.Status200OK) : BadRequest(result);
        }

        [HttpPost]
        public async Task<IActionResult> SignUpNormalUser([FromForm] NormalUserFormDto formDto)
        {
            var result = await repo.SignUpNormalUser(formDto);

            return result.Succeeded ? StatusCode(StatusCodes.Status200OK) : BadRequest(result);
        }

        [HttpPost]
        public async Task<IActionResult> SignUpCompany([FromForm] CompanyFormDto formDto)
        {
            var result = await repo.SignUpCompany(formDto);

            return result.Succeeded ? StatusCode(StatusCodes.Status200OK) : BadRequest(result);
        }

        [HttpPost]
        public async Task<IActionResult> LogInUser(LogInFormDto formDto)
        {
            var result = await repo.LogInUser(formDto);

            // The login result goes back with 200 whatever it holds, so success or failure must be
            // read from its content.
            return Ok(result);
        }

        [HttpPost]
        public async Task<IActionResult> LogOutUser()
        {
            await repo.LogOutAsync();

            return Ok();
        }

        [HttpPut]
        public async Task<IActionResult> ResetSession(LogInFormDto formDto)
        {
            // Only the Email and Password fields of the login form are used here.
            await repo.ResetAllSessionAsync(formDto.Email, formDto.Password);

            return Ok();
        }

        [HttpPost]
        public async Task<IActionResult> ReSubmitNormalUser([FromForm] NormalUserFormDto formDto)
        {
            await repo.ReSubmitNormalUserAsync(formDto);

            return Ok();
        }

        [HttpPost]
        public async Task<IActionResult> ReSubmitCompany([FromForm] CompanyFormDto formDto)
        {
            await repo.ReSubmitCompanyAsync(formDto);

            return Ok();
        }
    }
}
