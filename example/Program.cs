/*
 * Builds a two-column contact table in memory, exports it once to an .xlsx workbook with a named
 * sheet and once to a .csv file, and prints where each file went.
 */
using System;
using System.Data;
using System.IO;
using PhoneBook;

namespace PhoneBook.Example
{
    class Program
    {
        /// <summary>
        /// 把一个通讯录导出为Excel和Csv
        /// </summary>
        static void Main(string[] args)
        {
            DataTable table = new DataTable();
            table.Columns.Add("姓名");
            table.Columns.Add("电话");
            table.Rows.Add("张三", "013800138000");
            table.Rows.Add("李四", "13900139000");

            // GetFullPath resolves these bare names against the current working directory, not the
            // program's folder, so the files land wherever the program is started from.
            string xlsx = Path.GetFullPath("contacts.xlsx");
            string csv = Path.GetFullPath("contacts.csv");
            ExcelFile.DataTableToExcel(table, xlsx, "通讯录");
            ExcelFile.DataTableToCsv(table, csv);
            Console.WriteLine("已导出：" + xlsx);
            Console.WriteLine("已导出：" + csv);
        }
    }
}
