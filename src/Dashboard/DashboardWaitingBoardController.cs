/*
 * Lists companies and normal users on the waiting board, page by page with sort and date filters,
 * and fetches a single company or normal user. Every action forwards to the user repository and
 * returns its result.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Users;
using ObroVo_Repositories.Users;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;
namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardWaitingBoardController : ControllerBase
    {
        private readonly IUserRepository userRepository;

        public DashboardWaitingBoardController(IUserRepository userRepository)
        {
            this.userRepository = userRepository;
        }
        /// <summary>
        /// The action name makes the route segment GetGetCompanyWaitingBoard; search defaults to an
        /// empty string and pageSize to 20.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetGetCompanyWaitingBoard(CompanySort? companySort, bool? isAsc, DateTime? from, DateTime? to, int pageSize = 20, int pageNum = 0, string search = "")
        {
            var res = await userRepository.GetCompanyWaitingBoard(pageSize, pageNum, search, companySort, isAsc, from, to);
            return Ok(res);
        }

        [HttpGet]
        public async Task<IActionResult> GetNormalUserWaitingBoard(NormalUserSort? normalUserSort, bool? isAsc, DateTime? from, DateTime? to, int pageSize = 20, int pageNum = 0, string search = "")
        {
            var res = await userRepository.GetNormalUserWaitingBoard(pageSize, pageNum, search, normalUserSort, isAsc, from, to);
            return Ok(res);
        }


        /// <summary>
        /// Calls the same repository method as DashboardUserController.GetCompany, so both routes
        /// return the same data for an Id.
        /// </summary>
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
    }
}
