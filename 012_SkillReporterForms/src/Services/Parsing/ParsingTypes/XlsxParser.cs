/*
 * Writes a collection of TraningSessionParsingModel objects to a stream as an Excel workbook with
 * one sheet named "Sessions". ParserSession builds the package, reads the model's properties once
 * by reflection and hands that same array to the column, header and data steps, so property order
 * sets column order throughout. Row 1 holds headers, taken from each property's first attribute
 * argument or else its name. Each model then fills one row from row 2 down, with every cell stored
 * as text.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using SkillReporter.Core.Models.Parsing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SkillReporter.Forms.Services.Parsing.ParsingTypes
{
    public class XlsxParser
    {
        public void ParserSession(
            Stream stream,
            System.Collections.Generic.IEnumerable<TraningSessionParsingModel> dataModels)
        {
            using var document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook);
            var workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();

            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(new SheetData());

            // The same array, in the same order, drives the widths, headers and cell values, so
            // property index i always maps to column i + 1.
            var properties = typeof(TraningSessionParsingModel).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            InitializeColumns(worksheetPart, properties);

            InitializeSheets(workbookPart, worksheetPart);

            var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

            InitializeHeaders(sheetData, properties);

            InitializeData(sheetData, dataModels, properties);

            // The workbook part is saved before closing so that the sheet list added by
            // InitializeSheets is written into the package.
            workbookPart.Workbook.Save();
            document.Close();
        }

        /// <summary>
        /// Gives each property one fixed-width column whose width is the character count of the
        /// header text InitializeHeaders writes for it. A property named Duration with no attribute
        /// gets width 8; with an attribute, the length of its first constructor argument as text is
        /// used.
        /// </summary>
        private void InitializeColumns(WorksheetPart worksheetPart, PropertyInfo[] properties)
        {
            var needInsert = false;

            var columns = worksheetPart.Worksheet.GetFirstChild<Columns>();

            if (columns == null)
            {
                columns = new Columns();
                needInsert = true;
            }

            for (var i = 0; i < properties.Length; i++)
            {
                var property = properties[i];
                var customAtrString = property.CustomAttributes.FirstOrDefault();

                var value = customAtrString  == null
                    ? property.Name.Length
                    : customAtrString.ConstructorArguments?.FirstOrDefault().Value.ToString().Length ?? 0;

                var column = new Column
                {
                    Min = (uint)(i + 1),
                    Max = (uint)(i + 1),
                    Width = value,
                    CustomWidth = true
                };

                columns.Append(column);
            }

            if (needInsert)
            {
                // The schema requires the columns element ahead of sheetData, so a newly built one
                // goes in at index 0 rather than being appended.
                worksheetPart.Worksheet.InsertAt(columns, 0);
            }
        }

        /// <summary>
        /// Registers the worksheet in the workbook under the relationship id from GetIdOfPart;
        /// without this sheet entry the worksheet part would not show as a sheet.
        /// </summary>
        private void InitializeSheets(WorkbookPart workbookPart, WorksheetPart worksheetPart)
        {
            var sheets = workbookPart.Workbook.AppendChild(new Sheets());
            var sheet = new Sheet
            {
                Id = workbookPart.GetIdOfPart(worksheetPart),
                SheetId = 1,
                Name = "Sessions"
            };
            sheets.Append(sheet);
        }

        private void InitializeHeaders(SheetData sheetData, PropertyInfo[] properties)
        {
            var headerRow = new Row { RowIndex = 1 };
            sheetData.Append(headerRow);

            for (var i = 0; i < properties.Length; ++i)
            {
                var property = properties[i];
                var attri = property.CustomAttributes.FirstOrDefault();

                if (attri == null)
                {
                    InsertCell(headerRow, i + 1, property.Name, CellValues.String);
                }
                else
                {
                    InsertCell(headerRow, i + 1, attri.ConstructorArguments?.FirstOrDefault().Value.ToString(), CellValues.String);
                }
            }
        }

        private void InitializeData(SheetData sheetData, System.Collections.Generic.IEnumerable<TraningSessionParsingModel> dataModels, PropertyInfo[] properties)
        {
            // Row index is i + 2 because row 1 holds the headers, so the third model (i = 2) lands
            // in row 4.
            for (var i = 0; i < dataModels.Count(); ++i)
            {
                var row = new Row { RowIndex = (uint)(i + 2) };
                sheetData.Append(row);

                var dataModel = dataModels.ElementAt(i);

                for (var j = 0; j < properties.Length; ++j)
                {
                    var value = properties[j].GetValue(dataModel);
                    // A null property value becomes an empty cell, and every value passes through
                    // ReplaceHexadecimalSymbols before being stored.
                    InsertCell(row, j + 1, ReplaceHexadecimalSymbols(value?.ToString() ?? string.Empty), CellValues.String);
                }
            }
        }

        private static void InsertCell(Row row, int cellNumber, string text, CellValues type)
        {
            // The column letter is 'A' shifted by cellNumber - 1, so cellNumber 3 in row 5 gives
            // the reference C5.
            var refCell = new Cell { CellReference = $"{(char)('A' + cellNumber - 1)}{row.RowIndex}" };
            // A null reference child appends the cell at the end, keeping cells in the ascending
            // column order they are created in.
            row.InsertBefore(refCell, null);
            refCell.CellValue = new CellValue(text);
            refCell.DataType = new EnumValue<CellValues>(type);
        }

        private static string ReplaceHexadecimalSymbols(string text)
        {
            // Matches control characters below 0x20 except tab, line feed and carriage return,
            // which XML 1.0 does not allow in text, so they are removed instead of being written
            // into the sheet XML.
            var regex = "[\x00-\x08\x0B\x0C\x0E-\x1F]";
            return Regex.Replace(text, regex, "", RegexOptions.Compiled);
        }
    }
}
