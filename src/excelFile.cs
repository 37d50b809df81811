/*
 * Reads Excel workbooks through the ACE OLE DB provider into DataTables, and writes DataTables,
 * ArrayLists and DataGridView contents out as CSV, plain text or xlsx files. The readers open a
 * connection, pick a sheet from the provider's table schema, fill a fresh DataSet and close the
 * connection in a finally block. The xlsx writers drive Excel through COM interop: they write a
 * header row, copy the data into an object[,] array and assign it to a text-formatted range in a
 * single Value2 call. Two xlsx writers fall back to a CSV file when Excel fails, and every CSV
 * writer quotes its values through CsvField.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using System.Data.SQLite;

namespace PhoneBook
{
    //Excel
    public class ExcelFile
    {
        /// <summary>
        /// 获取excel列名
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public static DataTable GetExcelColumnDatatable(string fileUrl, string table)
        {
            // HDR=Yes makes the first sheet row supply the column names, and IMEX=1 has the
            // provider read mixed-type columns as text.
            string strConn = string.Format("Provider=Microsoft.Ace.OleDb.12.0;Data Source={0};Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'", fileUrl);
            OleDbConnection conn = new OleDbConnection(strConn);

            try
            {
                // The connection was just created, so it is Closed and is always opened here.
                if (conn.State == ConnectionState.Broken || conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }
                // Takes the first entry of the Tables schema, whatever the provider lists first,
                // with none of the reserved-name skipping done in GetExcelDatatable; a file with
                // no tables throws at Rows[0].
                string SheetName = conn.GetOleDbSchemaTable(System.Data.OleDb.OleDbSchemaGuid.Tables, null).Rows[0]["TABLE_NAME"].ToString().Trim();

                // "top 1" limits the read to one data row, because only the column schema, which
                // comes from the header row, is wanted.
                OleDbDataAdapter MyCommand = new OleDbDataAdapter("select top 1 * from [" + SheetName + "]", conn);

                DataSet ds = new DataSet();
                // The DataSet is new, so the table that Fill names after `table` is the only one
                // and is found at Tables[0].
                MyCommand.Fill(ds, table);

                DataTable dt = ds.Tables[0];

                LogClass.WriteLogFile("加载文件：" + fileUrl + " 以获取列名");
                LogClass.WriteLogFile("读取Sheet页：" + SheetName);

                return dt;
            }
            catch (Exception ex)
            {
                // The exception goes back to the caller, and the finally block still closes the
                // connection.
                throw ex;
            }
            finally
            {
                // This runs on both return and throw; the filled DataTable is disconnected, so it
                // stays usable after the close.
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 读取全部Excel数据
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public static DataTable GetExcelDatatable(string fileUrl, string table)
        {
            DataTable dt = null;
            string strConn = string.Format("Provider=Microsoft.Ace.OleDb.12.0;Data Source={0};Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'", fileUrl);
            OleDbConnection conn = new OleDbConnection(strConn);

            try
            {
                if (conn.State == ConnectionState.Broken || conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                DataTable dtSheetName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                string sheetName = "";
                // With several schema rows the loop stops at the first name that is not
                // Print_Titles, Print_Area or ExternalData. For example, rows "Print_Area" and
                // "Sheet1$" give "Sheet1$". If every name is reserved, the last one is kept.
                if (dtSheetName.Rows.Count > 1)
                {
                    //获取第一个非保留页
                    for (int i = 0; i < dtSheetName.Rows.Count; i++)
                    {
                        sheetName = dtSheetName.Rows[i]["TABLE_NAME"].ToString();
                        if (sheetName.Equals("Print_Titles") || sheetName.Equals("Print_Area") || sheetName.Equals("ExternalData"))
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // With a single row it is taken directly; with zero rows Rows[0] throws and
                    // the exception reaches the caller.
                    sheetName = dtSheetName.Rows[0]["TABLE_NAME"].ToString();
                }
                // The square brackets delimit the sheet name inside the query.
                OleDbDataAdapter MyCommand = new OleDbDataAdapter("select * from [" + sheetName + "]", conn);

                DataSet ds = new DataSet();
                MyCommand.Fill(ds, table);
                dt = ds.Tables[0];
                LogClass.WriteLogFile("Excel数据总数：" + dt.Rows.Count);
                return dt;
            }
            catch (Exception ex)
            {
                // Failures are rethrown here, whereas GetExcelDatatableBySheetName logs them and
                // returns null.
                throw ex;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// 读取Excel数据
        /// </summary>
        /// <param name="fileUrl"></param>
        /// <returns></returns>
        public static DataTable GetExcelDatatableBySheetName(string fileUrl, string table, string sheetName)
        {
            DataTable dt = null;
            string strConn = string.Format("Provider=Microsoft.Ace.OleDb.12.0;Data Source={0};Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'", fileUrl);
            OleDbConnection conn = new OleDbConnection(strConn);

            try
            {
                if (conn.State == ConnectionState.Broken || conn.State == ConnectionState.Closed)
                {
                    conn.Open();
                }

                DataTable dtSheetName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                // A ']' would end the bracketed name in the query early, so such names are logged
                // and null is returned. A null sheetName passes this check.
                if (sheetName != null && sheetName.IndexOf(']') >= 0)
                {
                    LogClass.WriteErrorFile("Excel文件读取错误：无效的Sheet名称 " + sheetName);
                    return dt;
                }

                OleDbDataAdapter MyCommand = new OleDbDataAdapter("select * from [" + sheetName + "]", conn);
                DataSet ds = new DataSet();
                MyCommand.Fill(ds, table);
                dt = ds.Tables[0];
                LogClass.WriteLogFile("加载数据文件：" + fileUrl);
                LogClass.WriteLogFile("读取Sheet页：" + sheetName);
                LogClass.WriteLogFile("Excel数据总数：" + dt.Rows.Count);

                return dt;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or an unknown sheet, is logged and null is
                // returned instead of an exception, so callers must check the result for null.
                LogClass.WriteErrorFile("Excel文件读取错误：" + ex.Message);
                return dt;
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Datatable导出Csv
        /// </summary>
        /// <param name="table"></param>
        /// <param name="file"></param>
        public static void DataTableToCsv(DataTable table, string file)
        {
            string title = "";
            // FileMode.Create overwrites an existing file. Encoding.UTF8 makes the writer emit a
            // byte-order mark, unlike the UTF8Encoding(false) used by the ArrayList writers.
            FileStream fs = new FileStream(file, System.IO.FileMode.Create);
            StreamWriter sw = new StreamWriter(new BufferedStream(fs), System.Text.Encoding.UTF8);
            for (int i = 0; i < table.Columns.Count; i++)
            {
                // Every field is followed by ",\t". The Substring below removes the final
                // separator. Example: columns A and B give "A,\tB,\t", which becomes "A,\tB" plus a
                // newline.
                title += table.Columns[i].ColumnName + ",\t";
            }
            // With zero columns the title is empty, and Substring with a length of -2 throws
            // ArgumentOutOfRangeException.
            title = title.Substring(0, title.Length - 2) + "\n";
            sw.Write(title);
            foreach (DataRow row in table.Rows)
            {
                string line = "";
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    // Each value after the first starts with a tab, as in the header. A value with a
                    // comma, quote or line break is quoted together with that tab.
                    line += CsvField((i == 0 ? "" : "\t") + row[i].ToString().Trim()) + ",";
                }
                // This drops the trailing comma. For example, fields "x" and "\ty" give "x,\ty,"
                // and then "x,\ty" plus a newline.
                line = line.Substring(0, line.Length - 1) + "\n";
                sw.Write(line);
            }
            // Closing the writer flushes the BufferedStream into the file before the FileStream
            // itself is closed.
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// 导出ArrayList,Csv
        /// </summary>
        /// <param name="list"></param>
        /// <param name="columnName"></param>
        /// <param name="strFileName"></param>
        public static void ArrayListToCsv(ArrayList list, string columnName, string strFileName)
        {
            try
            {
                string strBufferLine = "";
                FileStream objFileStream = new FileStream(strFileName, System.IO.FileMode.Create);
                // UTF8Encoding(false) writes no byte-order mark.
                UTF8Encoding encoding = new UTF8Encoding(false);
                StreamWriter objStreamWriter = new StreamWriter(new BufferedStream(objFileStream), encoding);
                // The header line is written exactly as given. Only the data values go through
                // CsvField.
                strBufferLine += columnName + "\n";
                objStreamWriter.Write(strBufferLine);
                for (int i = 0; i < list.Count; i++)
                {
                    string strData = "";
                    // Each element becomes a one-field row, quoted by CsvField when it contains a
                    // comma, quote or line break.
                    strData += CsvField(list[i]) + "\n";
                    objStreamWriter.Write(strData);
                }
                objStreamWriter.Close();
                objFileStream.Close();
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller cannot tell that the file is missing or
                // incomplete.
                LogClass.WriteErrorFile("ArrayListToCsv失败，错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 导出ArrayList,Txt
        /// </summary>
        /// <param name="list"></param>
        /// <param name="strFileName"></param>
        public static void ArrayListToTxt(ArrayList list, string strFileName)
        {
            try
            {
                FileStream objFileStream = new FileStream(strFileName, FileMode.Create);
                UTF8Encoding encoding = new UTF8Encoding(false);
                StreamWriter objStreamWriter = new StreamWriter(new BufferedStream(objFileStream), encoding);
                for (int i = 0; i < list.Count; i++)
                {
                    string strData = "";
                    // A null element concatenates as an empty line. Lines end in "\r\n" here,
                    // while the CSV writers use "\n".
                    strData += list[i] + "\r\n";
                    objStreamWriter.Write(strData);
                }
                objStreamWriter.Close();
                objFileStream.Close();
            }
            catch (Exception ex)
            {
                LogClass.WriteErrorFile("ArrayListToTxt失败，错误信息：" + ex.Message);
            }
        }

        /// <summary> 
        /// DataTable导出Excel 
        /// </summary> 
        /// <param name="tmpDataTable">DataTable源数据</param> 
        /// <param name="strFileName">保存位置</param> 
        public static void DataTableToExcel(DataTable tmpDataTable, string strFileName, string strSheetName)
        {
            Excel.Application excelApp = null;
            try
            {
                // A null table returns before any Excel instance is started.
                if (tmpDataTable == null)
                    return;
                int rowNum = tmpDataTable.Rows.Count;
                int columnNum = tmpDataTable.Columns.Count;
                // Excel cell indices start at 1. The header goes in row 1, and colIndex is
                // incremented before use, so the first column is 1.
                int rowIndex = 1;
                int colIndex = 0;

                //新建Excel实例
                excelApp = new Excel.Application();
                excelApp.DefaultFilePath = "";
                excelApp.DisplayAlerts = true;
                // With one sheet per new workbook, Worksheets[1] is the only sheet.
                excelApp.SheetsInNewWorkbook = 1;
                //创建工作表
                Excel.Workbook xBk = excelApp.Workbooks.Add(true);
                Excel.Worksheet xSt = (Excel.Worksheet)xBk.Worksheets[1];
                //设置工作表的名称
                xSt.Name = strSheetName;
                //写入列名
                foreach (System.Data.DataColumn dc in tmpDataTable.Columns)
                {
                    colIndex++;
                    excelApp.Cells[rowIndex, colIndex] = dc.ColumnName;
                }

                //写入数据数组
                object[,] objData = new object[rowNum, columnNum];
                // All values are first copied into an array so the sheet can be written with one
                // COM assignment instead of one call per cell.
                for (int i = 0; i < rowNum; i++)
                {
                    for (int j = 0; j < columnNum; j++)
                    {
                        objData[i, j] = tmpDataTable.Rows[i][j];
                    }
                }

                //设置单元格为文本格式
                Excel.Range range = xSt.Range[excelApp.Cells[2, 1], excelApp.Cells[rowNum + 1, columnNum]];
                // The text format is set before the values are assigned, so Excel stores them as
                // text instead of converting them to numbers or dates.
                range.NumberFormat = "@";
                range.Value2 = objData;

                //自动调整单元格宽度，必须将方法放在这个位置
                range.EntireColumn.AutoFit();

                //保存Excel并结束Excel进程 
                xBk.Saved = true;
                xBk.SaveCopyAs(strFileName);
                excelApp.Quit();

                // The collection lets the runtime release the COM wrappers that still refer to
                // Excel objects.
                GC.Collect();
            }
            catch (Exception e)
            {
                // The fallback swaps ".xlsx" for ".csv" in the path, so "out.xlsx" becomes
                // "out.csv". A path without ".xlsx" is reused as it is. The CSV is written before
                // the error is logged.
                DataTableToCsv(tmpDataTable, strFileName.Replace(".xlsx", ".csv"));
                LogClass.WriteErrorFile("DataTableToExcel失败，错误信息：" + e.Message);
                // excelApp is still null if creating the Excel instance itself failed.
                if (excelApp != null)
                    excelApp.Quit();
            }
        }

        /// <summary> 
        /// ArrayList导出Excel 
        /// </summary> 
        /// <param name="list">ArrayList源数据</param> 
        /// <param name="columnName">列名</param> 
        /// <param name="strFileName">保存位置</param> 
		public static void ArrayListToExcel(ArrayList list, string columnName, string strFileName)
        {
            Excel.Application excelApp = null;
            try
            {
                if (list == null)
                    return;
                int rowNum = list.Count;
                int rowIndex = 1;
                //新建Excel实例
                excelApp = new Excel.Application();
                excelApp.DefaultFilePath = "";
                excelApp.DisplayAlerts = true;
                excelApp.SheetsInNewWorkbook = 1;
                //创建工作表
                Excel.Workbook xBk = excelApp.Workbooks.Add(true);
                Excel.Worksheet xSt = (Excel.Worksheet)xBk.Worksheets[1];

                //写入列名
                excelApp.Cells[rowIndex, 1] = columnName;

                //写入数据数组
                object[,] objData = new object[rowNum, 1];
                for (int i = 0; i < rowNum; i++)
                {
                    objData[i, 0] = list[i];
                }

                //设置单元格为文本格式
                Excel.Range range = xSt.Range[excelApp.Cells[rowIndex + 1, 1], excelApp.Cells[rowNum + 1, 1]];
                range.NumberFormat = "@";
                range.Value2 = objData;

                //自动调整单元格宽度，必须将方法放在这个位置
                range.EntireColumn.AutoFit();

                //保存Excel并结束Excel进程 
                xBk.Saved = true;
                xBk.SaveCopyAs(strFileName);
                excelApp.Quit();

                GC.Collect();
            }
            catch (Exception ex)
            {
                // Unlike DataTableToExcel, this method writes no CSV fallback on failure.
                LogClass.WriteErrorFile("ArrayListToExcel失败，错误信息：" + ex.Message);
                if (excelApp != null)
                    excelApp.Quit();
            }
        }

        /// <summary>
        /// 导出DataGridView中的数据到Excel文件
        /// </summary>
        public static void ExportExcel(string fileName, DataGridView myDGV)
        {
            string saveFileName = "";
            // The dialog's FileName is preset to the suggested fileName, and its filter offers
            // only .xlsx.
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.DefaultExt = "xlsx";
            saveDialog.Filter = "Excel文件|*.xlsx";
            saveDialog.FileName = fileName;
            // Cancelling returns before Excel is started.
            if (saveDialog.ShowDialog() != DialogResult.OK) return; //被点了取消
            saveFileName = saveDialog.FileName;
            Excel.Application xlApp = new Excel.Application();
            if (xlApp == null)
            {
                System.Windows.Forms.MessageBox.Show("无法创建Excel对象，可能您的机子未安装Excel");
                return;
            }
            // The xlWBATWorksheet template creates a workbook with a single worksheet.
            Excel.Workbook xlBook = xlApp.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);
            Excel.Worksheet xlSheet = (Excel.Worksheet)xlBook.Worksheets[1];

            //写入DGV的列名
            for (int i = 0; i < myDGV.ColumnCount; i++)
            {
                if (myDGV.Columns[i].Visible == true)
                {
                    // A grid column i always maps to Excel column i + 1, so a hidden column leaves
                    // an empty column instead of shifting the columns after it.
                    xlSheet.Cells[1, i + 1] = myDGV.Columns[i].HeaderText;
                }
            }

            //写入DGV的内容
            object[,] objData = new object[myDGV.Rows.Count, myDGV.ColumnCount];
            for (int i = 0; i < myDGV.Rows.Count; i++)
            {
                for (int j = 0; j < myDGV.ColumnCount; j++)
                {
                    // Hidden columns are left null, so their cells stay empty under the blank
                    // headers.
                    if (myDGV.Columns[j].Visible == true)
                    {
                        objData[i, j] = myDGV.Rows[i].Cells[j].Value;
                    }
                }

                //当myDGV.Rows.Count值很大时，软件容易当掉，可在for循环中加上Application.DoEvents()，使软件不卡死  
                System.Windows.Forms.Application.DoEvents();
            }

            //设置单元格为文本格式
            Excel.Range range = xlSheet.Range[xlApp.Cells[2, 1], xlApp.Cells[myDGV.Rows.Count + 1, myDGV.ColumnCount]];
            range.NumberFormat = "@";
            range.Value2 = objData;


            //保存文件
            if (saveDialog.FileName != "")
            {
                try
                {
                    xlBook.Saved = true;
                    xlBook.SaveCopyAs(saveFileName);
                }
                catch (Exception ex)
                {
                    // A save failure is shown to the user, and the success message below is skipped.
                    System.Windows.Forms.MessageBox.Show("导出文件时出错,文件可能正被打开！\n" + ex.Message);
                    saveFileName = "";
                }
            }


            // Excel is closed whether or not the save succeeded.
            xlApp.Quit();
            GC.Collect();//强行销毁
            // An empty saveFileName marks a failed save, and no success message is shown.
            if (saveFileName == "") return; //导出失败
            System.Windows.Forms.MessageBox.Show("数据已导出至： " + saveFileName + "", "信息提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);


        }

        /// <summary>
        /// 导出DataGridView数据，文件为Xlsx
        /// </summary>
        /// <param name="myDGV"></param>
        /// <param name="strFileName"></param>
        /// <param name="strSheetName"></param>
        public static void DataGridViewToExcel(DataGridView myDGV, string strFileName, string strSheetName)
        {
            Excel.Application xlApp = null;
            try
            {
                // Creating the instance inside try sends a failure straight to the catch block,
                // which writes the CSV fallback.
                xlApp = new Excel.Application();
                if (xlApp == null)
                {
                    System.Windows.Forms.MessageBox.Show("无法创建Excel对象，可能您的机子未安装Excel");
                    return;
                }
                Excel.Workbook xlBook = xlApp.Workbooks.Add(Excel.XlWBATemplate.xlWBATWorksheet);
                Excel.Worksheet xlSheet = (Excel.Worksheet)xlBook.Worksheets[1];

                //写入DGV的列名
                for (int i = 0; i < myDGV.ColumnCount; i++)
                {
                    if (myDGV.Columns[i].Visible == true)
                    {
                        // Headers use the same i + 1 mapping as ExportExcel, so hidden columns
                        // stay blank.
                        xlSheet.Cells[1, i + 1] = myDGV.Columns[i].HeaderText;
                    }
                }

                //写入DGV的内容
                object[,] objData = new object[myDGV.Rows.Count, myDGV.ColumnCount];
                for (int i = 0; i < myDGV.Rows.Count; i++)
                {
                    for (int j = 0; j < myDGV.ColumnCount; j++)
                    {
                        if (myDGV.Columns[j].Visible == true)
                        {
                            objData[i, j] = myDGV.Rows[i].Cells[j].Value;
                        }
                    }

                    //当myDGV.Rows.Count值很大时，软件容易当掉，可在for循环中加上Application.DoEvents()，使软件不卡死  
                    System.Windows.Forms.Application.DoEvents();
                }

                //设置单元格为文本格式，写入数据数组
                Excel.Range range = xlSheet.Range[xlApp.Cells[2, 1], xlApp.Cells[myDGV.Rows.Count + 1, myDGV.ColumnCount]];
                range.NumberFormat = "@";
                range.Value2 = objData;

                //设置sheet名称
                xlSheet.Name = strSheetName;

                //自动调整单元格宽度，必须将方法放在这个位置
                range.EntireColumn.AutoFit();


                //保存文件
                xlBook.Saved = true;
                // The file is written with SaveCopyAs to strFileName with no dialog, and an
                // existing file at that path may be replaced.
                xlBook.SaveCopyAs(strFileName);
                xlApp.Quit();

                GC.Collect();//强行销毁
            }
            catch (Exception e)
            {
                // On any failure the grid is written to a CSV path in which ".xlsx" is replaced by
                // ".csv".
                DataGridViewToCsv(myDGV, strFileName.Replace(".xlsx", ".csv"));
                LogClass.WriteErrorFile("DataTableToExcel失败，错误信息：" + e.Message);
                if (xlApp != null)
                    xlApp.Quit();
            }
        }

        /// <summary>
        /// 导出DataGridView数据，文件为Csv，行数大于100W时使用
        /// </summary>
        /// <param name="myDGV"></param>
        /// <param name="file"></param>
        public static void DataGridViewToCsv(DataGridView myDGV, string file)
        {
            string title = "";
            FileStream fs = new FileStream(file, System.IO.FileMode.Create);
            StreamWriter sw = new StreamWriter(new BufferedStream(fs), System.Text.Encoding.UTF8);
            // Every column goes into the header, hidden ones included, unlike the xlsx exports,
            // which leave hidden columns blank.
            for (int i = 0; i < myDGV.ColumnCount; i++)
            {
                title += myDGV.Columns[i].HeaderText + ",\t";
            }
            // This removes the final ",\t", as in DataTableToCsv. With zero columns, Substring
            // throws.
            title = title.Substring(0, title.Length - 2) + "\n";
            sw.Write(title);
            for (int i = 0; i < myDGV.Rows.Count; i++)
            {
                string line = "";
                for (int j = 0; j < myDGV.ColumnCount; j++)
                {
                    // Concatenating a null cell value yields an empty field. Quoting is as in
                    // DataTableToCsv.
                    line += CsvField((j == 0 ? "" : "\t") + myDGV.Rows[i].Cells[j].Value) + ",";
                }
                // This drops the trailing comma left by the last field.
                line = line.Substring(0, line.Length - 1) + "\n";
                sw.Write(line);
            }
            // Closing the writer flushes the buffer before the FileStream is closed.
            sw.Close();
            fs.Close();
        }

        /// <summary>
        /// Csv字段：含逗号、引号或换行时加引号，引号写两遍；null为空字段
        /// </summary>
        /// <param name="value"></param>
        private static string CsvField(object value)
        {
            // Convert.ToString turns null into an empty string, so a null value gives an empty
            // field.
            string field = Convert.ToString(value);
            // A value with no comma, quote, carriage return or newline is returned unchanged.
            if (field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0)
                return field;
            // Quotes are doubled and the whole field is wrapped. For example, a"b,c becomes
            // "a""b,c".
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }
    }
}
