// Stands in for Npoi.Mapper's Mapper (not served): Save writes objects as rows of one sheet of an .xlsx
// (.xls when the file name says so) workbook, a header row first, through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Npoi.Mapper.Attributes;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Npoi.Mapper
{
    public class Mapper
    {
        /// <summary>
        /// Writes <paramref name="objects"/> to the sheet <paramref name="sheetName"/> of the workbook at
        /// <paramref name="path"/>: one column per public readable property, headed by its [Column] name.
        /// With <paramref name="overwrite"/> a new workbook replaces the file; otherwise an existing file
        /// is opened and only that sheet is written anew.
        /// </summary>
        public void Save<T>(string path, IEnumerable<T> objects, string sheetName, bool overwrite = true)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            bool xls = string.Equals(Path.GetExtension(path), ".xls", StringComparison.OrdinalIgnoreCase);
            IWorkbook workbook = null;
            if (!overwrite && File.Exists(path))
            {
                using (var input = new FileStream(path, FileMode.Open, FileAccess.Read))
                    workbook = WorkbookFactory.Create(input);
            }
            if (workbook == null)
                workbook = xls ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();

            sheetName = string.IsNullOrEmpty(sheetName) ? "sheet1" : sheetName;
            int existing = workbook.GetSheetIndex(sheetName);
            if (existing >= 0)
                workbook.RemoveSheetAt(existing);
            ISheet sheet = workbook.CreateSheet(sheetName);

            var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
            IRow header = sheet.CreateRow(0);
            for (int col = 0; col < properties.Length; col++)
            {
                var column = properties[col].GetCustomAttribute<ColumnAttribute>();
                header.CreateCell(col).SetCellValue(column?.Name ?? properties[col].Name);
            }

            int rowIndex = 1;
            foreach (T item in objects ?? Enumerable.Empty<T>())
            {
                IRow row = sheet.CreateRow(rowIndex++);
                for (int col = 0; col < properties.Length; col++)
                {
                    object value = properties[col].GetValue(item);
                    if (value == null)
                        continue;
                    ICell cell = row.CreateCell(col);
                    switch (Type.GetTypeCode(value.GetType()))
                    {
                        case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                        case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                        case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                            cell.SetCellValue(Convert.ToDouble(value));
                            break;
                        case TypeCode.Boolean:
                            cell.SetCellValue((bool)value);
                            break;
                        case TypeCode.DateTime:
                            cell.SetCellValue((DateTime)value);
                            break;
                        default:
                            cell.SetCellValue(value.ToString());
                            break;
                    }
                }
            }

            using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
                workbook.Write(output);
        }
    }
}
