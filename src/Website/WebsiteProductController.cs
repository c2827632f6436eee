/*
 * Provides the website product catalogue: a filtered, sorted and paged listing, plus adding a
 * product to favorites and removing it again, all forwarded to the injected product repository.
 */
using ObroVo_DTO.CommonDto;
using ObroVo_DTO.Product;
using ObroVo_Repositories.Product;
using ObroVo_SharedKernal.Enum;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Website
{
    [Route("api/[controller]/[action]")]
	[ApiController]
	public class WebsiteProductController : ControllerBase
	{
		private readonly IProductRepository productRepo;

		public WebsiteProductController(IProductRepository productRepo)
		{
			this.productRepo = productRepo;
		}

		[HttpGet]
		[Produces(typeof(CommonResponseDto<ProductDto>))]
		public async Task<IActionResult> GetAll
			(string? search, double? fromPrice, double? toPrice, DateTime? from, DateTime? to,
			[FromQuery] IEnumerable<Guid>? categoryIds, bool? getAllFavorite, bool? previouslyPurchase,
			bool isAsc, int pageSize = 20, int pageNum = 0, ProductSort productSort = ProductSort.CreationDate)
		{
            // Arguments are reordered to match the repository signature; without query values this
            // asks for page 0 of 20 sorted by creation date.
            var result = await productRepo.GetAllForWebsiteAsync(search, categoryIds, pageSize, pageNum, getAllFavorite,
																  previouslyPurchase, productSort, isAsc, fromPrice, toPrice, from, to);

            return Ok(result);
		}

		[HttpPut]
		public async Task<IActionResult> AddToFavorite(Guid productId)
		{
			await productRepo.AddToFavoriteAsync(productId);

			return Ok();
		}

		[HttpDelete]
		public async Task<IActionResult> RemoveFromFavorite(Guid productId)
		{
			await productRepo.RemoveFromFavoriteAsync(productId);

			return Ok();
		}
	}
}
