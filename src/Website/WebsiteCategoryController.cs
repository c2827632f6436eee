/*
 * Gives the public website a paged, searchable category list by forwarding the query values to the
 * repository's website listing, which is separate from the dashboard listing.
 */
using ObroVo_DTO.Category;
using ObroVo_Repositories.Category;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace SelviVo.Controllers.Website
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class WebsiteCategoryController : ControllerBase
    {

        private readonly ICategoryRepository categoryRepo;

        public WebsiteCategoryController(ICategoryRepository categoryRepo)
        {
            this.categoryRepo = categoryRepo;
        }


        [HttpGet]
		public async Task<IActionResult> GetAll(string? search, int pageSize = 20, int pageNum = 0)
        {
            // Without query values this asks for page 0 of 20 with no search.
            var result = await categoryRepo.GetAllForWebsiteAsync(pageSize,pageNum,search);

            return Ok(result);
        }
    }
}
