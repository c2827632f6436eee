/*
 * Writes rows to an .xlsx stream and reads an uploaded sheet back into rows keyed by header.
 */
using ClosedXML.Excel;
using ObroVo_DTO.CommonDto;

namespace ObroVo_SharedKernal.Helper;

public static class ExcelHelper
{
	public static (FileDto file, MemoryStream stream) Export<T>(IEnumerable<T> rows, string name)
	{
		using var workbook = new XLWorkbook();
		workbook.AddWorksheet(name).Cell(1, 1).InsertTable(rows.ToList());
		var stream = new MemoryStream();
		workbook.SaveAs(stream);
		// Rewound so the caller reads from the start; the caller owns the stream.
		stream.Position = 0;
		return (new FileDto
		{
			FileName = $"{name}.xlsx",
			ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
		}, stream);
	}

	public static List<Dictionary<string, string>> Read(IFormFile file)
	{
		using var workbook = new XLWorkbook(file.OpenReadStream());
		var rows = workbook.Worksheet(1).RowsUsed().ToList();
		if (rows.Count == 0) return [];
		var headers = rows[0].CellsUsed().ToDictionary(c => c.Address.ColumnNumber, c => c.GetString().Trim());
		// Headers come from the first used row, keyed by column number. Each later row maps header
		// text to trimmed cell text, and repeated header texts make ToDictionary throw.
		return rows.Skip(1).Select(r => headers.ToDictionary(h => h.Value, h => r.Cell(h.Key).GetString().Trim())).ToList();
	}
}
