/*
 * Serves dashboard notification endpoints through the injected notification repository: listing,
 * marking one or all as read, counting unread items, and updating the FCM token and language
 * stored for an employee. None of the update actions takes an employee id, so the repository alone
 * resolves whose data changes.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Notification;
using ObroVo_Repositories.Notification;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardNotificationController : ControllerBase
    {
        private readonly INotificationRepo notificationRepo;

        public DashboardNotificationController(INotificationRepo notificationRepo)
        {
            this.notificationRepo = notificationRepo;
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<NotificationDto>>))]
        public async Task<IActionResult> GetAll(int pageSize = 30, int pageNum = 0)
        {
            // Paging defaults to 30 items from page 0 when the query omits it.
            return Ok(await notificationRepo.GetAllAsync(pageSize, pageNum));
        }
        [HttpPut]
        public async Task<IActionResult> MarkAsRead(Guid id)
        {
            await notificationRepo.ReadOneAsync(id);
            return Ok();
        }


        [HttpPut]

        public async Task<IActionResult> MarkAllAsRead()
        {
            // Takes no arguments at all; the set of notifications marked read is chosen entirely
            // by the repository.
            await notificationRepo.ReadAllAsync();
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> ChangeFcmToken(string fcmToken)
        {
            await notificationRepo.ChangeEmployeeFcmTokenAsync(fcmToken);
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> ChangeLanguage(string language)
        {
            await notificationRepo.ChangeEmployeeLanguageAsync(language);
            return Ok();
        }

        /// <summary>
        /// The count is returned as the raw repository value in the 200 body, with no Produces type
        /// hint unlike GetAll.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> GetUnReadCount()
        {
            return Ok(await notificationRepo.GetUnReadCountForEmployeeAsync());
        }


    }
}
