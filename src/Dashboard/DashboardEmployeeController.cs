/*
 * Serves dashboard endpoints for staff sign-in, employee records and roles by passing bound
 * request values straight to the injected permission repository. Reads wrap the repository result
 * in a 200 response, writes await the repository call and return an empty 200, and the export
 * streams a file the repository builds.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Employee;
using ObroVo_DTO.Permission;
using ObroVo_Repositories.Permission;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Dashboard
{
    /// <summary>
    /// Actions are reached at api/DashboardEmployee/{action name}, and ApiController answers a
    /// request whose bound model fails validation with a 400 before the action runs.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardEmployeeController : ControllerBase
    {
        private readonly IPermissionRepo permissionRepo;

        public DashboardEmployeeController(IPermissionRepo permissionRepo)
        {
            this.permissionRepo = permissionRepo;
        }

        /// <summary>
        /// The three values are read from posted form fields, and AllowAnonymous opts this action
        /// out of authorization requirements so it can be called before signing in.
        /// </summary>
        [HttpPost]
        [Produces(typeof(EmployeeDto))]
        [AllowAnonymous]
        public async Task<IActionResult> SignIn([FromForm] string email, [FromForm] string password, [FromForm] string reCaptchaResponse)
        {
            return Ok(await permissionRepo.SignInIntoDashboardAsync(email, password, reCaptchaResponse));
        }
        #region Employee


        [HttpPost]
        public async Task<IActionResult> Add(EmployeeFormDto employeeFormDto)
        {
            // The DTO is a complex type and is bound from the request body; Ok is reached only
            // after the repository call finishes, and any exception it throws propagates instead.
            await permissionRepo.AddEmployeeAsync(employeeFormDto);
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> Update(EmployeeFormDto employeeFormDto)
        {
            await permissionRepo.UpdateEmployeeAsync(employeeFormDto);
            return Ok();
        }
        [HttpDelete]
        public async Task<IActionResult> Remove(Guid employeeId)
        {
            await permissionRepo.RemoveEmployeeAsync(employeeId);
            return Ok();
        }
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<EmployeeDto>>))]
        public async Task<IActionResult> GetAllEmployee(EmployeeSort? employeeSort,bool? isAsc,string search,bool? isActive, [FromQuery] List<Guid>? roleIds, int pageSize = 20 , int pageNum = 0)
        {
            // Omitted pageSize and pageNum default to 20 and 0, and roleIds binds from repeated
            // query keys such as roleIds=a&roleIds=b; the repository takes paging ahead of the
            // filters, in a different order from this signature.
            return Ok(await permissionRepo.GetAllEmployeeAsync(pageSize, pageNum, employeeSort, isAsc,search,isActive, roleIds));
        }
        [HttpGet]
        [Produces(typeof(CommonResponseDto<EmployeeDto>))]
        public async Task<IActionResult> GetEmployee(Guid id)
        {
            return Ok(await permissionRepo.GetEmployeeAsync(id));
        }


        #endregion
        #region Role
        [HttpPost]
        public async Task<IActionResult> AddRole(RoleFormDto roleFormDto)
        {
            await permissionRepo.AddAsync(roleFormDto);
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> UpdateRole(RoleFormDto roleFormDto, Guid id)
        {
            await permissionRepo.UpdateAsync(roleFormDto, id);
            return Ok();
        }
        [HttpDelete]
        public async Task<IActionResult> RemoveRole(Guid id)
        {
            await permissionRepo.RemoveAsync(id);
            return Ok();
        }
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<RoleDto>>))]
        public async Task<IActionResult> GetAllRole(string search)
        {
            return Ok(await permissionRepo.GetAllAsync(search));
        }
        [HttpGet]
        [Produces(typeof(CommonResponseDto<RoleDto>))]
        public async Task<IActionResult> GetRole(Guid id)
        {
            return Ok(await permissionRepo.GetAsync(id));
        }

        [HttpPut]
        public async Task<IActionResult> ChangeEmployeeRole(Guid userId, List<Guid> roleIds)
        {
            await permissionRepo.ChangeEmployeeRoleAsync(userId, roleIds);
            return Ok();
        }


        /// <summary>
        /// Like GetCurrentUserInfo below, this action opts out of authorization requirements
        /// through AllowAnonymous.
        /// </summary>
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<RoleDto>>))]
        [AllowAnonymous]
        public async Task<IActionResult> GetEmployeeRole()
        {
            return Ok(await permissionRepo.GetEmployeeRoleAsync());
        }
        [HttpGet]
        [Produces(typeof(CommonResponseDto<EmployeeDto>))]
        [AllowAnonymous]
        public async Task<IActionResult> GetCurrentUserInfo()
        {
            return Ok(await permissionRepo.GetCurrentUserInfoAsync());
        }


        [HttpGet]
        public async Task<IActionResult> ExportEmployeeToExcel(string? search, bool? isActive, [FromQuery] List<Guid> roleIds)
        {
            // The repository returns the file's metadata and its content stream as a pair; File
            // sends the stream as a download named by that metadata and disposes it once written.
            var (file, stream) = await permissionRepo.ExportEmployeeToExcelAsync(search, isActive, roleIds);
            return File(stream, file.ContentType, file.FileName);
        }

        #endregion
    }
}
