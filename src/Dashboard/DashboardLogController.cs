/*
 * Serves dashboard read endpoints over yearly order logs and top buyers through the injected order
 * repository, returning each repository result unchanged in a 200 response. Both yearly log
 * actions forward identical arguments to the same repository method, so they return the same data.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Log;
using ObroVo_DTO.Order;
using ObroVo_DTO.Users;
using ObroVo_Repositories.Order;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardLogController : ControllerBase
    {
        private readonly IOrderRepository orderRepository;

        public DashboardLogController(IOrderRepository orderRepository)
        {
            this.orderRepository = orderRepository;
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<OrderLogDto>))]
        public async Task<IActionResult> GetYearLog(int year ,Guid? categoryId ,string search,bool isAsc ,int pageSize = 100,int pageNum = 0,
            OrderLogSort orderLogSort = OrderLogSort.PayDate)
        {
            
            return Ok(await orderRepository.GetLogByYearAsync(year, search, pageSize, pageNum, categoryId, orderLogSort, isAsc));
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<OrderLogDto>))]
        public async Task<IActionResult> GetYearLog2(int year, Guid? categoryId, string search, bool isAsc, int pageSize = 100, int pageNum = 0,
            OrderLogSort orderLogSort = OrderLogSort.PayDate)
        {

            return Ok(await orderRepository.GetLogByYearAsync(year, search, pageSize, pageNum, categoryId, orderLogSort, isAsc));
        }
        
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<UserDto>>))]
        public async Task<IActionResult> GetMostUserBuy(int pageSize = 50, int pageNum = 0)
        {
            // Top buyers are paged with defaults of 50 per page from page 0.
            return Ok(await orderRepository.GetMostUserBuyAsync(pageSize,pageNum));
        }

    }
}
