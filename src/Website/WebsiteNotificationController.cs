/*
 * Serves notifications over HTTP: paged listing, marking one or all as read, an unread count, and
 * updating the push token and language stored for the user. None of the actions takes a user id,
 * so the notification repository decides whose data each call reads or changes.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Notification;
using ObroVo_Repositories.Notification;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Website
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class WebsiteNotificationController : ControllerBase
    {
        private readonly INotificationRepo notificationRepo;

		public WebsiteNotificationController(INotificationRepo notificationRepo)
		{
			this.notificationRepo = notificationRepo;
		}

        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<NotificationDto>>))]
		public async Task<IActionResult> GetAll(int pageSize = 30, int pageNum = 0)
        {
            var result = await notificationRepo.GetAllAsync(pageSize, pageNum);
            return Ok(result);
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
			await notificationRepo.ReadAllAsync();
			return Ok();
		}

        [HttpPut]
        public async Task<IActionResult> ChangeFcmToken(string fcmToken)
        {
            // The token arrives as a query value and is passed on unchanged.
            await notificationRepo.ChangeUserFcmTokenAsync(fcmToken);
            return Ok();
        }

        [HttpPut]
        public async Task<IActionResult> ChangeLanguage(string language)
        {
            await notificationRepo.ChangeUserLanguageAsync(language);
            return Ok();
        }

        [HttpGet]
        public async Task<IActionResult> GetUnReadCount()
        {
            var result = await notificationRepo.GetUnReadCountForUserAsync();
            return Ok(result);
        }
    }
}
