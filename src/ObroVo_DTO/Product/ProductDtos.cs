/*
 * Product shapes. The update form extends the add form with an Id; the image is an upload on input
 * and a saved path on output. ProductDto adds PlanPrice and PlanProductId. OrderRepository charges
 * PlanPrice when it is set, otherwise Price, and checks order lines against Quantity.
 * ProductDetailsDto adds the per-expiry-date batches with their item and sold counts.
 */
namespace ObroVo_DTO.Product;

public class AddProductDto
{
	public string Name { get; set; } = "";
	public string? Description { get; set; }
	public double Price { get; set; }
	public Guid CategoryId { get; set; }
	public IFormFile? Image { get; set; }
}

public class UpdateProductDto : AddProductDto
{
	public Guid Id { get; set; }
}

public class ProductDto
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public string? Description { get; set; }
	public double Price { get; set; }
	public double? PlanPrice { get; set; }
	public Guid? PlanProductId { get; set; }
	public string? Image { get; set; }
	public Guid CategoryId { get; set; }
	public string? CategoryName { get; set; }
	public int Quantity { get; set; }
	public bool IsFavorite { get; set; }
	public DateTime CreationDate { get; set; }
}

public class ProductDetailsDto : ProductDto
{
	public List<ProductExpireDateDto> ExpireDates { get; set; } = [];
}

public class ProductExpireDateDto
{
	public Guid Id { get; set; }
	public DateTime ExpireDate { get; set; }
	public int ItemsCount { get; set; }
	public int SoldCount { get; set; }
}
