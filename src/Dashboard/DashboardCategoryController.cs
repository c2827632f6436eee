/*
 * Exposes category create, update, delete, paged listing, single lookup and Excel export as HTTP
 * actions that pass their input to the injected category repository. Writes answer an empty 200,
 * and reads return the repository's result as the body.
 */
using ObroVo_DTO.Category;
using ObroVo_Repositories.Category;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Dashboard
{
	[Route("api/[controller]/[action]")]
	[ApiController]
	public class DashboardCategoryController : ControllerBase
	{
		private readonly ICategoryRepository categoryRepo;

		public DashboardCategoryController(ICategoryRepository categoryRepo)
		{
			this.categoryRepo = categoryRepo;
		}

		[HttpPost]
		public async Task<IActionResult> Add([FromForm] AddCategoryDto addCategoryDto)
		{
			await categoryRepo.AddAsync(addCategoryDto);

			return Ok();
		}

		[HttpPut]
		public async Task<IActionResult> Update([FromForm] UpdateCategoryDto updateCategoryDto)
		{
			await categoryRepo.UpdateAsync(updateCategoryDto);

			return Ok();
		}

		[HttpDelete]
		public async Task<IActionResult> Remove(Guid id)
		{
			await categoryRepo.RemoveAsync(id);

			return Ok();
		}

		[HttpGet]
		public async Task<IActionResult> GetAll(string? search, int pageSize = 20, int pageNum = 0)
		{
            // With no query values this lists page 0 of 20 items unfiltered; the repository takes
            // size and page before search.
            var result = await categoryRepo.GetAllAsync(pageSize, pageNum, search);

				return Ok(result);
		}

		[HttpGet]
		public async Task<IActionResult> Get(Guid id)
		{
				var result = await categoryRepo.GetAsync(id);

				return Ok(result);
		}
		
		[HttpGet]
		public async Task<IActionResult> ExportToExcel(string? search)
		{
			var (file, stream) = await categoryRepo.ExportToExcelAsync(search);

			// The repository supplies both the stream and its file details, and File sends the
			// stream as a download under that name and content type.
			return File(stream,file.ContentType,file.FileName);
		}

	}
}
