// Stand-in for the ACE OLE DB provider (Microsoft.Ace.OleDb.12.0) behind System.Data.OleDb, which
// is Windows-only and throws under Mono. Compiled into the library off Windows only, with just the
// members that src/excelFile.cs calls; MiniExcel reads the .xlsx.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MiniExcelLibs;

namespace System.Data.OleDb
{
    internal static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    /// <summary>
    /// 连接：Data Source为Excel文件
    /// </summary>
    internal class OleDbConnection
    {
        private readonly DbConnectionStringBuilder settings = new DbConnectionStringBuilder();

        public OleDbConnection(string connectionString)
        {
            settings.ConnectionString = connectionString;
            State = ConnectionState.Closed;
        }

        public ConnectionState State { get; private set; }

        internal string DataSource
        {
            get { return settings["Data Source"].ToString(); }
        }

        public void Open()
        {
            if (!File.Exists(DataSource))
            {
                throw new FileNotFoundException("Could not find file '" + DataSource + "'.", DataSource);
            }
            State = ConnectionState.Open;
        }

        /// <summary>
        /// 每个工作表一行TABLE_NAME，如"Sheet1$"，按工作簿中的顺序
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable tables = new DataTable("Tables");
            tables.Columns.Add("TABLE_NAME");
            foreach (string name in MiniExcel.GetSheetNames(DataSource))
            {
                tables.Rows.Add(name + "$");
            }
            return tables;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// 执行"select * from [Sheet1$]"或"select top N * from [Sheet1$]"
    /// </summary>
    internal class OleDbDataAdapter
    {
        private readonly string command;
        private readonly OleDbConnection connection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            command = selectCommandText;
            connection = selectConnection;
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            // Only the two select forms named above are understood, and any other text, such as a
            // WHERE clause, throws here. The provider instead runs general SQL against the sheet.
            Match query = Regex.Match(command, @"^\s*select\s+(?:top\s+(\d+)\s+)?\*\s+from\s+\[(.*)\]\s*$", RegexOptions.IgnoreCase);
            string name = query.Groups[2].Value;
            string sheet = name.EndsWith("$") ? name.Substring(0, name.Length - 1) : null;
            if (!query.Success || !MiniExcel.GetSheetNames(connection.DataSource).Contains(sheet))
            {
                throw new InvalidOperationException("The Microsoft Access database engine could not find the object '" + name + "'.");
            }
            // The readers' connection strings set HDR=Yes (the first row gives the column names)
            // and IMEX=1 (every value comes back as text).
            List<IDictionary<string, object>> rows = MiniExcel.Query(connection.DataSource, sheetName: sheet).Cast<IDictionary<string, object>>().ToList();

            DataTable table = new DataTable(srcTable);
            List<string> letters = rows.Count > 0 ? rows[0].Keys.ToList() : new List<string>();
            for (int i = 0; i < letters.Count; i++)
            {
                object title = rows[0][letters[i]];
                table.Columns.Add(title == null ? "F" + (i + 1) : title.ToString(), typeof(string));
            }
            int top = query.Groups[1].Success ? int.Parse(query.Groups[1].Value) : int.MaxValue;
            foreach (IDictionary<string, object> row in rows.Skip(1).Take(top))
            {
                table.Rows.Add(letters.Select(l => row[l] == null ? DBNull.Value : (object)Convert.ToString(row[l])).ToArray());
            }
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }
}
