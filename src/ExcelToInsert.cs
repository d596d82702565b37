using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Data.Odbc;

namespace CoreClassLibrary
{
    /// <summary>
    /// Reads spreadsheet sheets and CSV files into ADO.NET tables. The constructor builds a Jet OLE
    /// DB connection string that every instance method shares. The sheet-index, all-sheets and
    /// sheet-name methods first read the workbook's table list from the schema rowset. The methods
    /// that return data then select whole sheets through an adapter, and ExcelToDataTable runs the
    /// single-sheet query for both ExcelDataSource overloads that return one table. The two static
    /// GetCsvData overloads do not use that state: they open the file's directory through the ODBC
    /// text driver, query the file as a table, and delete the file before rethrowing when anything
    /// fails.
    /// </summary>
    public class ExcelToInsert : OpeareExcel
    {
        /// <summary>
        /// Read by every instance method. It is assigned only in the constructor and only when the
        /// file exists; otherwise it stays null.
        /// </summary>
        private string strConn;

        public ExcelToInsert(string FielPath)
        {
            if (System.IO.File.Exists(FielPath))
            {
                // The Extended Properties part makes Jet open the file with its Excel driver, so
                // each sheet is exposed as a table. The path is inserted as given.
                strConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + FielPath + ";Extended Properties=Excel 5.0;";
            }
        }

        /// <summary>
        /// 读取指定sheet表里面的数据
        /// </summary>
        /// <param name="sheetname"></param>
        /// <returns></returns>
        public DataTable ExcelDataSource(string sheetname)
        {
            return ExcelToDataTable(sheetname);
        }

        /// <summary>
        /// Runs SELECT * on one sheet. Any ']' in the name is doubled so it stays inside the
        /// bracketed identifier, e.g. a]b becomes [a]]b], and null becomes an empty name. The
        /// adapter opens and closes the connection itself, and the result is the only table in the
        /// fresh DataSet, hence Tables[0].
        /// </summary>
        private DataTable ExcelToDataTable(string sheetname)
        {
            OleDbDataAdapter oledbda = new OleDbDataAdapter("select * from [" + (sheetname ?? "").Replace("]", "]]") + "]", this.strConn);
            DataSet ds = new DataSet();
            oledbda.Fill(ds, sheetname);
            return ds.Tables[0];
        }

        /// <summary>
        /// 读取indexsheet表里面的数据
        /// </summary>
        /// <param name="sheetIndex"></param>
        /// <returns></returns>
        public DataTable ExcelDataSource(int sheetIndex)
        {
            string sheetname = "";

            // The connection is opened only to read the schema and is closed in finally, so it is
            // released even if the schema call throws.
            OleDbConnection oldcon = new OleDbConnection(this.strConn);
            oldcon.Open();
            //读取中存在的表
            DataTable sheetNames;
            try
            {
                // The restriction array filters the fourth schema column, TABLE_TYPE, to entries
                // of type TABLE. Column 2 of each returned row is TABLE_NAME, which is what the
                // callers read.
                sheetNames = oldcon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            }
            finally
            {
                oldcon.Close();
            }

            // An index past the end falls back to the first sheet. For example, with 3 sheets
            // index 5 gives 3 < 6, so index 0 is used. With no sheets at all, Rows[0] throws.
            if (sheetNames.Rows.Count < sheetIndex + 1)
            {
                sheetIndex = 0;
            }

            sheetname = sheetNames.Rows[sheetIndex][2].ToString();
            return ExcelToDataTable(sheetname);
        }

        /// <summary>
        /// Loads every listed sheet into one DataSet, each table named after its sheet.
        /// </summary>
        public DataSet ExcelDataSource()
        {
            DataSet ds = new DataSet();
            OleDbConnection oldcon = new OleDbConnection(this.strConn);
            oldcon.Open();
            //读取中存在的表
            DataTable sheetNames;
            try
            {
                sheetNames = oldcon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            }
            finally
            {
                oldcon.Close();
            }

            // One adapter is reused: each pass swaps in a new select command bound to the already
            // closed connection, which Fill opens and closes on its own.
            OleDbDataAdapter da = new OleDbDataAdapter();
            string selectSqlTemplate = "SELECT * FROM [{0}]";
            foreach (DataRow drSheetName in sheetNames.Rows)
            {
                da.SelectCommand = new OleDbCommand(string.Format(selectSqlTemplate, drSheetName[2].ToString()), oldcon);
                da.Fill(ds, drSheetName[2].ToString());
            }
            return ds;
        }

        /// <summary>
        /// Excel中的sheet表的名称
        /// </summary>
        /// <returns>索引的表名</returns>
        public ArrayList ExcelSheetName()
        {
            ArrayList arrSheetName = new ArrayList();

            OleDbConnection oldcon = new OleDbConnection(this.strConn);
            oldcon.Open();
            //读取中存在的表
            DataTable sheetNames;
            try
            {
                sheetNames = oldcon.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            }
            finally
            {
                oldcon.Close();
            }
            // Names are returned in the order the schema rowset lists them, which is the same
            // order the index overload counts from.
            foreach (DataRow sheetName in sheetNames.Rows)
            {
                arrSheetName.Add(sheetName[2]);
            }

            return arrSheetName;
        }

        /// <summary>
        /// 获取Csv表中的数据
        /// </summary>
        /// <remarks>
        /// 使用这种方式得到数据需要引用：using System.Data.Odbc命名空间
        /// </remarks>
        /// <param name="filePath">文件的存放目录</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public static DataTable GetCsvData(string filePath, string fileName)
        {
            // Used only by the catch block, to delete the file when reading fails.
            string csvFilePath = System.IO.Path.Combine(filePath, fileName + ".csv");
            // The ODBC text driver treats the directory given as Dbq as the database and each file
            // with a listed extension as a table.
            string connString = "Driver={Microsoft Text Driver (*.txt; *.csv)};Dbq=" + filePath + ";Extensions=asc,csv,tab,txt;";

            try
            {
                using (OdbcConnection conn = new OdbcConnection(connString))
                {
                    conn.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.Connection = conn;

                    /*
                     * CSV驱动使用这种方式读取需要在文件名后+"#csv"，SQL语句实现如下
                     * SELECT * FROM file#csv
                     */
                    cmd.CommandText = "select * from [" + (fileName ?? "").Replace("]", "]]") + "#csv]";

                    OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    // Fill names the result table after fileName. The new DataSet holds just this
                    // table, so Tables[0] is it.
                    da.Fill(ds, fileName);

                    return ds.Tables[0];
                }

            }
            catch (Exception ex)
            {
                //删除文件
                if (System.IO.File.Exists(csvFilePath))
                    System.IO.File.Delete(csvFilePath);

                // On any failure, including a connection or driver error, the CSV file is deleted
                // before the exception is passed on, so it cannot be read again afterwards.
                throw ex;
            }
        }

        /// <summary>
        /// 读取csv数据获取数据
        /// </summary>
        /// <param name="path">文件的全路径</param>
        /// <returns></returns>
        public static DataTable GetCsvData(string path)
        {
            // The directory and bare name come from the full path through the UploadFile helpers.
            // The name is then queried with the #csv suffix, as in the two-argument overload.
            string fileDirectory = UploadFile.strFileDirectoryName(path);
            string fileName = UploadFile.strFileName(path);

            string connString = "Driver={Microsoft Text Driver (*.txt; *.csv)};Dbq=" + fileDirectory + ";Extensions=asc,csv,tab,txt;";

            try
            {
                using (OdbcConnection conn = new OdbcConnection(connString))
                {
                    conn.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.Connection = conn;

                    /*
                     * CSV驱动使用这种方式读取需要在文件名后+"#csv"，SQL语句实现如下
                     * SELECT * FROM file#csv
                     */
                    cmd.CommandText = "select * from [" + (fileName ?? "").Replace("]", "]]") + "#csv]";

                    OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                    DataSet ds = new DataSet();
                    da.Fill(ds, fileName);

                    return ds.Tables[0];
                }

            }
            catch (Exception ex)
            {
                //删除文件
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);

                // In this overload the file deleted on failure is the full path that was passed
                // in.
                throw ex;
            }
        }

    }
}
