/*
 * Category forms and view: the update form extends the add form with an Id, and the view returns
 * the saved image path and the product count.
 */
namespace ObroVo_DTO.Category;

public class AddCategoryDto
{
	public string Name { get; set; } = "";
	public IFormFile? Image { get; set; }
}

public class UpdateCategoryDto : AddCategoryDto
{
	public Guid Id { get; set; }
}

public class CategoryDto
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public string? Image { get; set; }
	public int ProductsCount { get; set; }
}
