// Stand-in for Microsoft Excel and its interop assembly (Microsoft.Office.Interop.Excel), which
// drive Excel through COM and cannot be had here. Only the members that src/excelFile.cs calls:
// the cells are kept in memory and SaveCopyAs writes a real .xlsx through MiniExcel.
using System;
using System.Collections.Generic;
using System.Linq;
using MiniExcelLibs;
using MiniExcelLibs.OpenXml;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlWBATemplate
    {
        xlWBATWorksheet = -4167
    }

    /// <summary>
    /// Excel程序
    /// </summary>
    public class Application
    {
        private readonly Workbooks workbooks;

        public Application()
        {
            workbooks = new Workbooks(this);
        }

        public string DefaultFilePath { get; set; }

        /// <summary>
        /// Nothing in this stub reads DisplayAlerts. In Excel, setting it to false suppresses
        /// prompts such as the question asked before overwriting a file.
        /// </summary>
        public bool DisplayAlerts { get; set; }

        public int SheetsInNewWorkbook { get; set; } = 1;

        public Workbooks Workbooks
        {
            get { return workbooks; }
        }

        /// <summary>
        /// 活动工作表的单元格
        /// </summary>
        public Range Cells
        {
            get { return ((Worksheet)workbooks.Active.Worksheets[1]).Cells; }
        }

        /// <summary>
        /// Quit does nothing in this stub, whereas Excel's Quit closes the Excel application.
        /// </summary>
        public void Quit()
        {
        }
    }

    /// <summary>
    /// 工作簿集合
    /// </summary>
    public class Workbooks
    {
        private readonly Application application;

        internal Workbooks(Application application)
        {
            this.application = application;
        }

        internal Workbook Active { get; private set; }

        /// <summary>
        /// 新建工作簿：xlWBATWorksheet得到一个工作表，其它按SheetsInNewWorkbook
        /// </summary>
        public Workbook Add(object template)
        {
            int count = template is XlWBATemplate ? 1 : application.SheetsInNewWorkbook;
            Active = new Workbook(count);
            return Active;
        }
    }

    /// <summary>
    /// 工作簿
    /// </summary>
    public class Workbook
    {
        private readonly List<Worksheet> worksheets = new List<Worksheet>();

        internal Workbook(int count)
        {
            for (int i = 1; i <= count; i++)
            {
                worksheets.Add(new Worksheet("Sheet" + i));
            }
        }

        /// <summary>
        /// 工作表，序号从1开始
        /// </summary>
        public Sheets Worksheets
        {
            get { return new Sheets(worksheets); }
        }

        public bool Saved { get; set; }

        /// <summary>
        /// 把每个工作表的名称和单元格写入.xlsx文件
        /// </summary>
        public void SaveCopyAs(object filename)
        {
            Dictionary<string, object> sheets = new Dictionary<string, object>();
            foreach (Worksheet sheet in worksheets)
            {
                sheets[sheet.Name] = sheet.Rows();
            }
            OpenXmlConfiguration plain = new OpenXmlConfiguration { FreezeRowCount = 0, AutoFilter = false };
            MiniExcel.SaveAs(filename.ToString(), sheets, printHeader: false, configuration: plain, overwriteFile: true);
        }
    }

    /// <summary>
    /// 工作表集合
    /// </summary>
    public class Sheets
    {
        private readonly List<Worksheet> worksheets;

        internal Sheets(List<Worksheet> worksheets)
        {
            this.worksheets = worksheets;
        }

        public object this[object index]
        {
            // Only numeric indexes work in this stub, since Convert.ToInt32 throws on a sheet
            // name, whereas Excel's Sheets collection also accepts a sheet's name.
            get { return worksheets[Convert.ToInt32(index) - 1]; }
        }
    }

    /// <summary>
    /// 工作表
    /// </summary>
    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();

        internal Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, 1048576, 16384); }
        }

        /// <summary>
        /// Range[cell1, cell2]：两个单元格之间的区域
        /// </summary>
        public Range Range
        {
            get { return Cells; }
        }

        /// <summary>
        /// 从第1行到最后一行，每行从第1列到最后一列的值
        /// </summary>
        internal List<Dictionary<string, object>> Rows()
        {
            int lastRow = Values.Keys.Select(k => k.Item1).DefaultIfEmpty(0).Max();
            int lastColumn = Values.Keys.Select(k => k.Item2).DefaultIfEmpty(0).Max();
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            for (int r = 1; r <= lastRow; r++)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                for (int c = 1; c <= lastColumn; c++)
                {
                    object value;
                    Values.TryGetValue(Tuple.Create(r, c), out value);
                    row["C" + c] = value;
                }
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>
    /// 单元格区域
    /// </summary>
    public class Range
    {
        private readonly Worksheet sheet;
        private readonly int row, column, lastRow, lastColumn;

        internal Range(Worksheet sheet, int row, int column, int lastRow, int lastColumn)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.lastRow = lastRow;
            this.lastColumn = lastColumn;
        }

        /// <summary>
        /// 两个整数得到区域内的单元格，两个区域得到它们之间的区域
        /// </summary>
        public dynamic this[object rowIndex, object columnIndex]
        {
            get
            {
                Range first = rowIndex as Range;
                Range last = columnIndex as Range;
                if (first != null && last != null)
                {
                    return new Range(sheet, Math.Min(first.row, last.row), Math.Min(first.column, last.column), Math.Max(first.lastRow, last.lastRow), Math.Max(first.lastColumn, last.lastColumn));
                }
                int r = row + Convert.ToInt32(rowIndex) - 1;
                int c = column + Convert.ToInt32(columnIndex) - 1;
                return new Range(sheet, r, c, r, c);
            }
            set
            {
                Write(row + Convert.ToInt32(rowIndex) - 1, column + Convert.ToInt32(columnIndex) - 1, (object)value);
            }
        }

        public object NumberFormat { get; set; }

        /// <summary>
        /// 从区域左上角写入object[,]数组
        /// </summary>
        public object Value2
        {
            set
            {
                object[,] block = (object[,])value;
                for (int i = 0; i < block.GetLength(0); i++)
                {
                    for (int j = 0; j < block.GetLength(1); j++)
                    {
                        Write(row + i, column + j, block[i, j]);
                    }
                }
            }
        }

        public Range EntireColumn
        {
            get { return new Range(sheet, 1, column, 1048576, lastColumn); }
        }

        /// <summary>
        /// AutoFit changes nothing in this stub, unlike Excel, which sizes the columns to fit their
        /// contents.
        /// </summary>
        public void AutoFit()
        {
        }

        /// <summary>
        /// 写入一个单元格；文本格式("@")的区域保存文本
        /// </summary>
        private void Write(int r, int c, object value)
        {
            if (value == null || value is DBNull)
            {
                sheet.Values.Remove(Tuple.Create(r, c));
                return;
            }
            sheet.Values[Tuple.Create(r, c)] = "@".Equals(NumberFormat) ? Convert.ToString(value) : value;
        }
    }
}
