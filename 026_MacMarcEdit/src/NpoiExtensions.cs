/*
 * Turns an NPOI spreadsheet cell into display text by its type: strings, dates in the cell's own
 * format, numbers, TRUE/FALSE, formulas and error names; a null cell or other type gives an empty
 * string.
 */
using NPOI.SS.UserModel;
using System;

public static class NpoiExtensions
{
	public static string GetFormattedCellValue(this ICell cell, IFormulaEvaluator eval = null)
	{
		if (cell != null)
		{
			switch (cell.CellType)
			{
				case CellType.String:
					try
					{
						return cell.RichStringCellValue.ToString();
					}
					catch
					{
						return cell.StringCellValue;
					}
				case CellType.Numeric:
					if (DateUtil.IsCellDateFormatted(cell))
					{
						DateTime date = cell.DateCellValue;
						// Swapping 'm' for 'M' lets .NET read the style's month codes, so "m/d/yy"
						// becomes "M/d/yy".
						String cellText = cell.CellStyle.GetDataFormatString().Replace('m', 'M');
						return date.ToString(cellText);
					}
					return cell.NumericCellValue.ToString();
				case CellType.Boolean:
					return cell.BooleanCellValue ? "TRUE" : "FALSE";
				case CellType.Formula:
					// With an evaluator, the cell's result replaces the formula and is formatted
					// recursively; without one, the formula text is returned.
					if (eval != null)
						return GetFormattedCellValue(eval.EvaluateInCell(cell));
					else
						return cell.CellFormula;
				case CellType.Error:
					return FormulaError.ForInt(cell.ErrorCellValue).String;
			}
		}

		return string.Empty;
	}
}
