/*
 * Exposes one endpoint that returns statistics from the settings repository, and [AllowAnonymous]
 * lets its requests through authorization without an authenticated user.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Settings;
using ObroVo_Repositories.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardSettingsController : ControllerBase
    {
        private readonly ISettingsRepo settingsRepo;

        public DashboardSettingsController(ISettingsRepo settingsRepo)
        {
            this.settingsRepo = settingsRepo;
        }
        /// <summary>
        /// The action takes no input, so its response depends only on what GetStatisticsAsync
        /// reads.
        /// </summary>
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> GetStatistics()
        {
            var res = await settingsRepo.GetStatisticsAsync();
            return Ok(res);
        }
    }
}
