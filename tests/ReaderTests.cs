/*
 * Checks ExcelFile's readers against one workbook that MiniExcel writes before each test: a
 * Contacts sheet with a header row, numbers and an empty cell, plus a Cities sheet. The tests
 * expect every value back as text and empty cells as DBNull. When a sheet cannot be read, they
 * expect a null result and a new line in the day's error log.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using MiniExcelLibs;
using PhoneBook;
using Xunit;

namespace PhoneBook.Tests
{
    public class ReaderTests
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

        public ReaderTests()
        {
            Dictionary<string, object> sheets = new Dictionary<string, object>();
            // MiniExcel writes the dictionary keys as a header row, so the sheet holds Name,
            // Phone, Age above three data rows. Age is stored as numbers so the tests can see the
            // readers turn them into text.
            sheets["Contacts"] = new[]
            {
                new Dictionary<string, object> { { "Name", "Zhang San" }, { "Phone", "013800138000" }, { "Age", 30 } },
                new Dictionary<string, object> { { "Name", "Li Si" }, { "Phone", null }, { "Age", 41 } },
                new Dictionary<string, object> { { "Name", "Wang Wu" }, { "Phone", "13900139000" }, { "Age", 52 } }
            };
            sheets["Cities"] = new[] { new Dictionary<string, object> { { "City", "Beijing" } } };
            MiniExcel.SaveAs(file, sheets);
        }

        private static object[][] Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => r.ItemArray).ToArray();
        }

        [Fact]
        public void GetExcelColumnDatatableGivesColumnNamesAndAtMostOneRow()
        {
            // All three column names are expected back, but only one of the three data rows.
            DataTable table = ExcelFile.GetExcelColumnDatatable(file, "Columns");

            Assert.Equal(new[] { "Name", "Phone", "Age" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Single(table.Rows);
        }

        [Fact]
        public void GetExcelDatatableGivesEveryRowOfFirstSheetAsText()
        {
            DataTable table = ExcelFile.GetExcelDatatable(file, "Contacts");

            // Age 30 must come back as the string "30", and Li Si's missing phone as DBNull.Value
            // rather than an empty string.
            Assert.Equal(new[]
            {
                new object[] { "Zhang San", "013800138000", "30" },
                new object[] { "Li Si", DBNull.Value, "41" },
                new object[] { "Wang Wu", "13900139000", "52" }
            }, Rows(table));
        }

        [Fact]
        public void GetExcelDatatableBySheetNameGivesNamedSheetOrNullAndLogsError()
        {
            DataTable table = ExcelFile.GetExcelDatatableBySheetName(file, "Cities", "Cities$");
            Assert.Equal("City", table.Columns[0].ColumnName);
            Assert.Equal(new[] { new object[] { "Beijing" } }, Rows(table));

            int logged = WriterTests.Errors().Length;
            Assert.Null(ExcelFile.GetExcelDatatableBySheetName(file, "Missing", "Missing$"));
            // Error lines are counted before the call because the day's error log keeps growing
            // across tests and runs. Exactly one new line must appear, and it must carry the
            // read-error prefix.
            Assert.Contains("Excel文件读取错误：", WriterTests.Errors().Skip(logged).Single());
            // A ']' in the name would end a bracketed sheet name such as [Cities$]. The reader is
            // expected to reject it with its own invalid-name message, which is the newest log
            // line.
            Assert.Null(ExcelFile.GetExcelDatatableBySheetName(file, "Bad", "Bad]$"));
            Assert.EndsWith("Excel文件读取错误：无效的Sheet名称 Bad]$", WriterTests.Errors().Last());
        }
    }
}
