/*
 * Exposes HTTP endpoints for plans, the users assigned to them and their products. Each action
 * binds request data and hands it straight to the plan repository, or to the product repository
 * for one export. Writes return an empty 200 once the awaited call finishes, reads wrap the
 * repository result in Ok, and exports stream a file whose type and name come from the repository.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Plan;
using ObroVo_DTO.Product;
using ObroVo_DTO.Users;
using ObroVo_Repositories.Plan;
using ObroVo_Repositories.Product;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.IdentityModel.Tokens;

namespace SelviVo.Controllers.Dashboard
{
    /// <summary>
    /// With [action] in the template, each method name is part of its URL, such as
    /// api/DashboardPlan/GetPlanUsers, so renaming an action changes its route.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardPlanController : ControllerBase
    {
        private readonly IPlanRepo planRepo;
        private readonly IProductRepository productRepo;

        public DashboardPlanController(IPlanRepo planRepo, IProductRepository productRepo)
        {
            this.planRepo = planRepo;
            this.productRepo = productRepo;
        }

        /// <summary>
        /// PlanFormDto binds from form fields, not JSON, and with [ApiController] an invalid model
        /// gets an automatic 400 before the repository runs.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Add([FromForm] PlanFormDto planFormDto)
        {
            await planRepo.AddAsync(planFormDto);
            return Ok();
        }

        [HttpPut]
        public async Task<IActionResult> Update([FromForm] PlanFormDto planFormDto)
        {
            await planRepo.UpdateAsync(planFormDto);
            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> Remove(Guid id)
        {
            await planRepo.RemoveAsync(id);
            return Ok();
        }


        /// <summary>
        /// Omitted paging falls back to pageSize 20 and pageNum 0, and absent nullable filters
        /// arrive as null.
        /// </summary>
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<PlanDto>>))]
        public async Task<IActionResult> GetAll(string? search, PlanSort? planSort, bool? isAsc, int pageSize = 20, int pageNum = 0)
        {
            var res = await planRepo.GetAllAsync(search, planSort, isAsc, pageSize, pageNum);
            return Ok(res);
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<PlanDto>))]
        public async Task<IActionResult> Get(Guid id)
        {
            var res = await planRepo.GetAsync(id);
            return Ok(res);
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<UserDto>>))]
        public async Task<IActionResult> GetPlanUsers(string? search, NormalUserSort? normalUserSort, bool? isAsc, Guid planId, int pageSize = 20, int pageNum = 0)
        {
            var res = await planRepo.GetPlanUserAsync(pageSize, pageNum, planId, search, normalUserSort, isAsc);
            return Ok(res);
        }
        /// <summary>
        /// The call passes the date range after the plan price range, which differs from the
        /// parameter order here, and all four price bounds are double?, so a positional swap would
        /// compile silently.
        /// </summary>
        [HttpGet]
        [Produces(typeof(CommonResponseDto<List<ProductDto>>))]
        public async Task<IActionResult> GetPlanProducts(string? search, ProductSort? productSort, bool? isAsc, double? fromOriginalPrice, double? toOriginalPrice, DateTime? from, DateTime? to, double? fromPlanPrice, double? toPlanPrice, [FromQuery] List<Guid> categoryIds, Guid planId, int pageSize = 20, int pageNum = 0)
        {
            var res = await planRepo.GetPlanProductAsync(pageSize, pageNum, planId, search, productSort, isAsc, fromOriginalPrice, toOriginalPrice, fromPlanPrice, toPlanPrice, from, to, categoryIds);
            return Ok(res);
        }

        /// <summary>
        /// userIds carries no binding attribute, unlike the lists elsewhere that are marked
        /// [FromQuery], so [ApiController] inference picks its source; force is forwarded
        /// unchanged.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> AddPlanUsers(Guid planId, List<Guid> userIds, bool force)
        {
            await planRepo.AddPlanUsersAsync(planId, userIds, force);
            return Ok();
        }
        [HttpPut]

        public async Task<IActionResult> UpdateProductPlanPrice(Guid id, double price)
        {
            await planRepo.UpdateProductPlanPriceAsync(id, price);
            return Ok();
        }

        [HttpDelete]

        public async Task<IActionResult> RemoveUserPlan(Guid id)
        {
            await planRepo.RemoveUserPlanAsync(id);
            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> RemoveProductPlan(Guid id)
        {
            await planRepo.RemoveProductPlanAsync(id);
            return Ok();
        }

        /// <summary>
        /// The parameters are listed as fromOriginalPrice, fromPlanPrice, toOriginalPrice,
        /// toPlanPrice, but the call passes both original-price bounds first. File wraps the stream
        /// in a FileStreamResult that writes and disposes it after the action returns.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ExportProductPlanExcelFileByPlanId(Guid planId, string? search, [FromQuery] IEnumerable<Guid>? categoryIds, double? fromOriginalPrice, double? fromPlanPrice, double? toOriginalPrice, double? toPlanPrice, DateTime? from, DateTime? to)
        {
            var (file, stream) = await productRepo.ExportProductPlanFileByPlanIdAsync(planId, search, categoryIds, fromOriginalPrice, toOriginalPrice, fromPlanPrice, toPlanPrice, from, to);
            return File(stream, file.ContentType, file.FileName);
        }

        [HttpGet]
        public async Task<IActionResult> ExportToExcel(string? search)
        {
            var (file, stream) = await planRepo.ExportToExcelAsync(search);

            return File(stream, file.ContentType, file.FileName);
        }
    }
}
