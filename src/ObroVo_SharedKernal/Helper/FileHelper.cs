/*
 * Saves an optional upload under the web root's Files folder with a random name keeping its
 * extension. Returns the served path, or null when nothing was sent.
 */
namespace ObroVo_SharedKernal.Helper;

public static class FileHelper
{
	public static async Task<string?> SaveFileAsync(this IFormFile? file, string webRootPath)
	{
		if (file == null) return null;
		var name = Guid.NewGuid() + Path.GetExtension(file.FileName);
		var folder = Path.Combine(webRootPath, "Files");
		Directory.CreateDirectory(folder);
		await using var stream = File.Create(Path.Combine(folder, name));
		await file.CopyToAsync(stream);
		return "/Files/" + name;
	}
}
