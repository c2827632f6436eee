/*
 * Gives access to user accounts: paged listing of companies and normal users with status and date
 * filters, single lookups, activation, rejection and deactivation, Excel exports and a token
 * refresh. Account actions go to the user repository, and only RefreshToken uses the
 * authentication repository. Each action awaits one repository call and returns its result or an
 * empty 200.
 */
using ObroVo_DTO.Auth;
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Users;
using ObroVo_Repositories.Authentication;
using ObroVo_Repositories.Users;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardUserController : ControllerBase
    {
        private readonly IUserRepository userRepository;
        private readonly IAuthenticationRepository authenticationRepository;

        public DashboardUserController(IUserRepository userRepository, IAuthenticationRepository authenticationRepository)
        {
            this.userRepository = userRepository;
            this.authenticationRepository = authenticationRepository;
        }
        /// <summary>
        /// search defaults to an empty string rather than null, so the repository receives "" when
        /// the query omits it; accountStatuses binds from repeated query keys.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetAllCompanies(CompanySort? companySort, bool? isAsc, [FromQuery] List<AccountStatus> accountStatuses, DateTime? from, DateTime? to, int pageSize = 20, int pageNum = 0, string search = "")
        {
            var res = await userRepository.GetAllCompanies(pageSize, pageNum, search, companySort, isAsc, accountStatuses, from, to);
            return Ok(res);
        }

        [HttpGet]
        public async Task<IActionResult> GetAllNormalUsers(NormalUserSort? normalUserSort, bool? isAsc, [FromQuery] List<AccountStatus> accountStatuses, DateTime? from, DateTime? to, int pageSize = 20, int pageNum = 0, string search = "")
        {
            var res = await userRepository.GetAllNormalUsers(pageSize, pageNum, search, normalUserSort, isAsc, accountStatuses, from, to);
            return Ok(res);
        }
        /// <summary>
        /// The query key is the parameter name as spelled, serach. It has no default and is a
        /// non-nullable string, so MVC treats it as required when nullable reference types are
        /// enabled, as the string? parameters elsewhere indicate.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetAllUsers(string serach, int pageSize = 20, int pageNum = 0)
        {
            var res = await userRepository.GetAllUsers(serach, pageSize, pageNum);
            return Ok(res);
        }
        [HttpGet]
        public async Task<IActionResult> GetCompany(Guid Id)
        {
            var res = await userRepository.GetCompany(Id);
            return Ok(res);
        }
        [HttpGet]
        public async Task<IActionResult> GetNormalUser(Guid Id)
        {
            var res = await userRepository.GetNormalUser(Id);
            return Ok(res);
        }
        [HttpPut]
        public async Task<IActionResult> ActiveUser(Guid Id)
        {
            await userRepository.ActiveUser(Id);
            return Ok();
        }

        /// <summary>
        /// Both Id and Message bind from the query string for this DELETE.
        /// </summary>
        [HttpDelete]
        public async Task<IActionResult> RejectUser(Guid Id, string Message)
        {
            await userRepository.RejectUser(Id, Message);
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> DeActiveUser(Guid id)
        {
            await userRepository.DeActiveUserAsync(id);
            return Ok();
        }

        /// <summary>
        /// [AllowAnonymous] lets this action run without an authenticated caller. OldToken is a
        /// simple string, so it binds from the query string, not the body.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public async Task<IActionResult> RefreshToken(string OldToken)
        {
            var res = await authenticationRepository.RefreshToken(OldToken);
            return Ok(res);
        }

        /// <summary>
        /// The list key must be spelled accountStatues in the query to bind. The resulting stream
        /// is written and disposed by the FileStreamResult that File returns.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ExportNormalUsersToExcel(string? search, [FromQuery] List<AccountStatus> accountStatues, DateTime? from, DateTime? to)
        {
            var (file, stream) = await userRepository.ExportNormalUsersToExcelAsync(search, accountStatues, from, to);
            return File(stream, file.ContentType, file.FileName);
        }

        [HttpGet]
        public async Task<IActionResult> ExportCompaniesToExcel(string? search, [FromQuery] List<AccountStatus> accountStatues, DateTime? from, DateTime? to)
        {
            var (file, stream) = await userRepository.ExportCompaniesToExcelAsync(search, accountStatues, from, to);
            return File(stream, file.ContentType, file.FileName);
        }
    }
}
