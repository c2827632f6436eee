/*
 * A generic response wrapper holding data or an error message, and the file metadata returned with
 * Excel exports.
 */
namespace ObroVo_DTO.CommonDto;

public class CommonResponseDto<T>
{
	public T? Data { get; set; }
	public string? ErrorMessage { get; set; }
}

public class FileDto
{
	public string FileName { get; set; } = "";
	public string ContentType { get; set; } = "";
}
