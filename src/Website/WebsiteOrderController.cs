/*
 * Lets website clients place orders, remove one, list orders with filters, view details, download
 * an order as an Excel file that needs a password, and ask for that password again. Each action
 * forwards to the injected order repository, and listing and detail use its client-facing paths.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Order;
using ObroVo_Repositories.Order;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Website
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class WebsiteOrderController : ControllerBase
    {
        private readonly IOrderRepository orderRepository;

		public WebsiteOrderController(IOrderRepository orderRepository)
		{
			this.orderRepository = orderRepository;
		}

        [HttpPost]
        public async Task<IActionResult> Add(List<AddOrderFormDto> orderDto)
        {
            var result = await orderRepository.AddAsync(orderDto);
            return Ok(result);
        }

        [HttpDelete]
        public async Task<IActionResult> Remove(Guid orderId)
        {
            await orderRepository.RemoveAsync(orderId);
            return Ok();
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<OrderDto>>))]
        public async Task<IActionResult> GetAll(OrderStatus? orderStatus, string? search, double? totalPrice,
                                                DateTime? from,DateTime? to, int pageSize = 10, int pageNum = 0)
        {
            // forClient: true selects the client view of the shared listing method; the two null
            // arguments fill positions this endpoint does not expose, and the filters follow in
            // the repository's own order.
            var result = await orderRepository.GetAllAsync(orderStatus, pageSize, pageNum, search,forClient: true,null,null,from,to,totalPrice);
            return Ok(result);
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<OrderDetailsDto>>))]
        public async Task<IActionResult> Get(Guid orderId)
        {
            var result = await orderRepository.GetDetailsForWebsiteAsync(orderId);
            return Ok(result);
        }

        [HttpGet]
        public async Task<IActionResult> ExportDetailsIntoExcelFile(Guid orderId,string password)
        {
            // The password travels as a query value and goes to the repository with the order id.
            var (file, stream) = await orderRepository.ExportOrderToExcelFileAsync(orderId, password);

            return File(stream,file.ContentType,file.FileName);
        }

        [HttpPut]
        public async Task<IActionResult> ResendOrderPassword(Guid orderId)
        {
            await orderRepository.ResendOrderPasswordAsync(orderId);

            return Ok();
        }
    }
}
