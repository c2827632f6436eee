/*
 * Role form and view: a name plus the same nine Has* permission flags that the Role entity stores;
 * RoleDto only adds the Id.
 */
namespace ObroVo_DTO.Permission;

public class RoleFormDto
{
	public string Name { get; set; } = "";
	public bool HasLog { get; set; }
	public bool HasUser { get; set; }
	public bool HasPlan { get; set; }
	public bool HasOrder { get; set; }
	public bool HasProduct { get; set; }
	public bool HasEmployee { get; set; }
	public bool HasCategory { get; set; }
	public bool HasWaitingBoard { get; set; }
	public bool HasBankTransaction { get; set; }
}

public class RoleDto : RoleFormDto
{
	public Guid Id { get; set; }
}
