/*
 * Checks each ExcelFile writer by writing into a fresh temp folder and reading the result back:
 * .xlsx through MiniExcel, .csv and .txt as raw text or bytes. Shared helpers build a contacts
 * table, a grid with a hidden column and today's error-log lines, and the other test classes reuse
 * them. Test parallelization is off for the whole assembly, since tests share the error log and
 * ExportExcelTests changes the process's current directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MiniExcelLibs;
using PhoneBook;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhoneBook.Tests
{
    public class WriterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and file
        /// names never collide between tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public WriterTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// 每行按列顺序的值
        /// </summary>
        internal static List<object[]> Sheet(string file, string sheetName)
        {
            // MiniExcel's Query uses no header row by default, so a header written by the exporter
            // comes back as rows[0] and is compared like data.
            return MiniExcel.Query(file, sheetName: sheetName).Cast<IDictionary<string, object>>().Select(r => r.Values.ToArray()).ToList();
        }

        /// <summary>
        /// 当天的错误日志
        /// </summary>
        internal static string[] Errors()
        {
            // Rebuilds the path that LogClass.WriteErrorFile writes to, so a change to that folder
            // or name pattern must be made in both places.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + "_Error.log");
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        internal static DataTable Contacts()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Phone");
            table.Rows.Add("Zhang San", "013800138000");
            // The spaces around Li Si are expected to survive in the .xlsx but be trimmed in the
            // .csv, as the tests below show.
            table.Rows.Add(" Li Si ", "13900139000");
            return table;
        }

        internal static DataGridView Grid()
        {
            DataGridView grid = new DataGridView();
            // With AllowUserToAddRows off, the grid has no trailing blank new row, so exporters
            // see exactly the two rows added here.
            grid.AllowUserToAddRows = false;
            grid.Columns.Add("name", "Name");
            grid.Columns.Add("id", "Id");
            grid.Columns.Add("phone", "Phone");
            // Id is hidden so the tests can check that .xlsx export leaves its column empty while
            // .csv export still writes its values.
            grid.Columns[1].Visible = false;
            grid.Rows.Add("Zhang San", 7, "013800138000");
            grid.Rows.Add("Li Si", 8, null);
            return grid;
        }

        [Fact]
        public void DataTableToExcelWritesSheetHeaderAndTextValues()
        {
            string file = Path.Combine(folder, "contacts.xlsx");
            ExcelFile.DataTableToExcel(Contacts(), file, "Contacts");

            List<object[]> rows = Sheet(file, "Contacts");
            Assert.Equal(new object[] { "Name", "Phone" }, rows[0]);
            Assert.Equal(new object[] { "Zhang San", "013800138000" }, rows[1]);
            Assert.Equal(new object[] { " Li Si ", "13900139000" }, rows[2]);
            Assert.Equal(3, rows.Count);
        }

        [Fact]
        public void DataTableToExcelFallsBackToCsvAndLogsWhenXlsxCannotBeWritten()
        {
            string file = Path.Combine(folder, "taken.xlsx");
            // A directory with the target's name makes the .xlsx write fail. The writer is
            // expected to fall back to a .csv with the same base name and log the failure.
            Directory.CreateDirectory(file);
            ExcelFile.DataTableToExcel(Contacts(), file, "Contacts");

            Assert.True(File.Exists(Path.Combine(folder, "taken.csv")));
            Assert.Contains("DataTableToExcel失败", Errors().Last());
        }

        [Fact]
        public void ArrayListToExcelWritesOneColumn()
        {
            string file = Path.Combine(folder, "phones.xlsx");
            ExcelFile.ArrayListToExcel(new ArrayList { "013800138000", "13900139000" }, "Phone", file);

            List<object[]> rows = Sheet(file, "Sheet1");
            // With no sheet name given, the sheet is Sheet1, and the list is written as one column
            // with the given header on top.
            Assert.Equal(new[] { "Phone", "013800138000", "13900139000" }, rows.Select(r => r.Single()).ToArray());
        }

        [Fact]
        public void DataGridViewToExcelLeavesHiddenColumnEmpty()
        {
            string file = Path.Combine(folder, "grid.xlsx");
            ExcelFile.DataGridViewToExcel(Grid(), file, "Grid");

            List<object[]> rows = Sheet(file, "Grid");
            Assert.Equal(new object[] { "Name", null, "Phone" }, rows[0]);
            Assert.Equal(new object[] { "Zhang San", null, "013800138000" }, rows[1]);
            Assert.Equal(new object[] { "Li Si", null, null }, rows[2]);
        }

        [Fact]
        public void ArrayListToCsvWritesHeaderThenOneLineAnItem()
        {
            string file = Path.Combine(folder, "phones.csv");
            ExcelFile.ArrayListToCsv(new ArrayList { "013800138000", 5, "Wang, Wu" }, "Phone", file);

            // Lines end in \n, the number 5 is written as 5, and the item holding a comma is
            // quoted. ReadAllText drops a leading UTF-8 byte order mark, so this test neither
            // needs nor checks one.
            Assert.Equal("Phone\n013800138000\n5\n\"Wang, Wu\"\n", File.ReadAllText(file));
        }

        [Fact]
        public void ArrayListToTxtWritesOneLineAnItem()
        {
            string file = Path.Combine(folder, "phones.txt");
            ExcelFile.ArrayListToTxt(new ArrayList { "Zhang San", "013800138000" }, file);

            // Unlike the .csv writers, the .txt writer is expected to end each line with \r\n.
            Assert.Equal("Zhang San\r\n013800138000\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void DataTableToCsvWritesOneFieldAColumn()
        {
            string file = Path.Combine(folder, "contacts.csv");
            DataTable table = Contacts();
            table.Rows.Add("Wang, Wu", "010,\"12\"\n34");
            ExcelFile.DataTableToCsv(table, file);

            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3).ToArray());
            // After the EF BB BF byte order mark, every field except a row's first is preceded by
            // a tab. Li Si's phone is written as ,\t13900139000, with his surrounding spaces
            // trimmed. A field that needs quotes gets the tab inside them, so the last phone
            // becomes ,"\t010,""12""\n34" with inner quotes doubled and the newline kept.
            Assert.Equal("Name,\tPhone\nZhang San,\t013800138000\nLi Si,\t13900139000\n\"Wang, Wu\",\"\t010,\"\"12\"\"\n34\"\n", Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
        }

        [Fact]
        public void DataGridViewToCsvIncludesHiddenColumnsAndEmptyFields()
        {
            string file = Path.Combine(folder, "grid.csv");
            DataGridView grid = Grid();
            grid.Rows.Add("Wang, Wu", 9, "010\n34");
            ExcelFile.DataGridViewToCsv(grid, file);

            // The hidden Id column is written like any other, and Li Si's null phone leaves an
            // empty field after its tab. The quoted multi-line phone again carries its tab inside
            // the quotes.
            Assert.Equal("Name,\tId,\tPhone\nZhang San,\t7,\t013800138000\nLi Si,\t8,\t\n\"Wang, Wu\",\t9,\"\t010\n34\"\n", File.ReadAllText(file));
        }
    }
}
