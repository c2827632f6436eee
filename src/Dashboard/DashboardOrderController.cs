/*
 * Serves dashboard order endpoints through the injected order repository: responding to an order
 * with a new status and note, listing and reading orders, and exporting either one order or a
 * filtered set to a spreadsheet file. Export actions deconstruct the repository's file metadata
 * and stream pair into a download response.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Order;
using ObroVo_Repositories.Order;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardOrderController : ControllerBase
    {
        private readonly IOrderRepository orderRepository;

        public DashboardOrderController(IOrderRepository orderRepository)
        {
            this.orderRepository = orderRepository;
        }

        [HttpPut]

        public async Task<IActionResult> ResponseOnOrder(Guid orderId, OrderStatus status, string note)
        {
            // orderId, status and note all bind from the query string; success is an empty 200
            // once the update completes.
            await orderRepository.ResponseOnOrderAsync(orderId, status, note);
            return Ok();
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<OrderDto>>))]
        public async Task<IActionResult> GetAll(Guid? userId, OrderStatus? orderStatus, string search, OrderSort? orderSort, DateTime? from, DateTime? to ,double? fromTotalPrice, double? toTotalPrice, bool? isAsc, int pageSize = 10, int pageNum = 0)
        {
            // Paging defaults to 10 rows from page 0; the repository takes status and paging first
            // and receives a fixed false as its fifth argument, so argument order must be matched
            // carefully when either signature changes.
            return Ok(await orderRepository.GetAllAsync(orderStatus,pageSize, pageNum, search ,false ,orderSort,isAsc,from, to ,fromTotalPrice, toTotalPrice ,userId));
        }
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<OrderDetailsDto>>))]
        public async Task<IActionResult> Get(Guid orderId)
        {
            return Ok(await orderRepository.GetDetailsAsync(orderId));
        }

        [HttpGet]
        public async Task<IActionResult> ExportDetailsIntoExcelFile(Guid orderId)
        {
            // File disposes the returned stream after writing it to the response.
            var (file, stream) = await orderRepository.ExportOrderToExcelFileAsync(orderId, string.Empty);
            return File(stream, file.ContentType, file.FileName);
        }




        [HttpGet]
        public async Task<IActionResult> ExportToExcel(OrderStatus? orderStatus,string? search, DateTime? from,DateTime? to ,double? fromTotalPrice,double? toTotalPrice
            ,Guid? userId = null)
        {
            var (file, stream) = await orderRepository.ExportToExcelAsync(orderStatus, search, from, to, fromTotalPrice, toTotalPrice,userId);
            return File(stream, file.ContentType, file.FileName);
        }
    }

    
}
