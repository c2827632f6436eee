/*
 * A plan form with an optional Id and an uploaded file, and a plan view with user and product
 * counts.
 */
namespace ObroVo_DTO.Plan;

public class PlanFormDto
{
	public Guid? Id { get; set; }
	public string Name { get; set; } = "";
	public IFormFile? File { get; set; }
}

public class PlanDto
{
	public Guid Id { get; set; }
	public string Name { get; set; } = "";
	public int UsersCount { get; set; }
	public int ProductsCount { get; set; }
	public DateTime CreationDate { get; set; }
}
