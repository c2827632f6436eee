/*
 * Serves product administration: adding, updating and removing products, editing or removing their
 * expire dates, importing item files, paging and fetching products, and producing several Excel
 * downloads. Every action delegates to the one injected product repository. Write actions return
 * an empty 200 after the awaited call, reads return the repository result, and exports turn the
 * returned file description and stream into a download.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Product;
using ObroVo_Repositories.Product;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;
namespace SelviVo.Controllers.Dashboard
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class DashboardProductController : ControllerBase
    {
        private readonly IProductRepository productRepo;

        public DashboardProductController(IProductRepository productRepo)
        {
            this.productRepo = productRepo;
        }

        [HttpPost]
        public async Task<IActionResult> Add([FromForm] AddProductDto addProductDto)
        {
            await productRepo.AddAsync(addProductDto);
            return Ok();
        }
        [HttpPut]
        public async Task<IActionResult> Update([FromForm]UpdateProductDto updateProductDto)
        {
            await productRepo.UpdateAsync(updateProductDto);
            return Ok();
        }

        /// <summary>
        /// force comes from the query string and is forwarded unchanged, so the repository alone
        /// decides its effect.
        /// </summary>
        [HttpDelete]
        public async Task<IActionResult> Remove(Guid id, bool force)
        {
            await productRepo.RemoveAsync(id, force);
            return Ok();
        }

        [HttpPut]
        public async Task<IActionResult> UpdateProductExpireDate(Guid productExpireDateId, DateTime newExpireDate)
        {
            await productRepo.UpdateProductExpireDateAsync(productExpireDateId, newExpireDate);
            return Ok();
        }

        [HttpDelete]
        public async Task<IActionResult> RemoveProductExpireDate(Guid productExpireDateId)
        {
            await productRepo.RemoveProductExpireDateAsync(productExpireDateId);
            return Ok();
        }

        /// <summary>
        /// Send this as multipart/form-data: the uploaded file binds to items and productExpireId
        /// is read from the same form, so both belong in one request.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> AddItems(IFormFile items, [FromForm] Guid productExpireId)
        {
            await productRepo.AddProductItemsAsync(items, productExpireId);
            return Ok();
        }
        /// <summary>
        /// Works like AddItems, but identifies the target by productId and expireDate instead of an
        /// existing expire-date id; all three values come from the same multipart form.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> AddItemsByProductId(IFormFile items, [FromForm] Guid productId, [FromForm] DateTime expireDate)
        {
            await productRepo.AddProductItemsByProductIdAsync(items, productId, expireDate);
            return Ok();
        }

        /// <summary>
        /// isAsc is a non-nullable bool, so an omitted value binds as false, and productSort
        /// defaults to ProductSort.From. categoryIds binds from repeated query keys such as
        /// categoryIds=a&amp;categoryIds=b.
        /// </summary>
        [HttpGet]
        [Produces(typeof(CommonResponseDto<ProductDto>))]
        public async Task<IActionResult> GetAll(string? search, [FromQuery] IEnumerable<Guid> categoryIds, double? fromPrice, double? toPrice, DateTime? from, DateTime? to, bool isAsc, int pageSize = 20, int pageNum = 0, ProductSort productSort = ProductSort.From)
        {
            var res = await productRepo.GetAllAsync(search, categoryIds, pageSize, pageNum, fromPrice, toPrice, from, to, productSort, isAsc);
            return Ok(res);
        }

        [HttpGet]
        [Produces(typeof(CommonResponseDto<ProductDetailsDto>))]
        public async Task<IActionResult> Get(Guid id)
        {
            var res = await productRepo.GetAsync(id);
            return Ok(res);
        }
        /// <summary>
        /// The repository method here returns synchronously, so the action is not async and must not
        /// await it.
        /// </summary>
        [HttpGet]
        public IActionResult ExportProductGuideImportExcelFile()
        {
            var (file, stream) = productRepo.ExportProductGuideImportExcelFile();

            return File(stream, file.ContentType, file.FileName);
        }

        /// <summary>
        /// The optional filters arrive as null when absent from the query and are passed on in the
        /// repository's parameter order.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ExportProductPlanGuideImportExcelFile(string? search, [FromQuery] IEnumerable<Guid>? categoryIds, double? fromPrice, double? toPrice, DateTime? from, DateTime? to)
        {
            var (file, stream) = await productRepo.ExportProductPlanGuideImportExcelFileAsync(search, categoryIds, fromPrice, toPrice, from, to);

            return File(stream, file.ContentType, file.FileName);
        }

        [HttpGet]
        public async Task<IActionResult> ExportProductItem(Guid productExpireId)
        {
            var (file, stream) = await productRepo.ExportProductItemAsync(productExpireId);

            return File(stream, file.ContentType, file.FileName);
        }

        /// <summary>
        /// Takes a product id where ExportProductItem takes a productExpireId; both stream the
        /// repository's file as a download.
        /// </summary>
        [HttpGet]
        public async Task<IActionResult> ExportAllProductItem(Guid productId)
        {
            var (file, stream) = await productRepo.ExportAllProductItemAsync(productId);

            return File(stream, file.ContentType, file.FileName);
        }
    }
}
