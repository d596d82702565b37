/*
 * Wraps one SqlConnection and one reusable SqlCommand, both set up by the constructor from a named
 * connection string in configuration ("LocalSqlServer" by default). Callers add parameters through
 * the AddParam overloads, then call an Exec method. ExecCmd* runs SQL text and ExecSP* runs a
 * stored procedure by name; each one overwrites CommandType and CommandText on the shared command
 * before executing. Results come back as nothing, a scalar (raw or passed through ChangeToolBox),
 * a live reader, a single DataRow, a DataTable or a DataSet. The last three are built by copying
 * reader rows with ChgDR2DT. Parameters stay on the command across calls until ClearParam runs,
 * and Dispose closes the connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace CoreClassLibrary
{
    /// <summary>
    /// MsSqlManager 的摘要说明
    /// </summary>
    public class MsSqlManager
    {

        #region 变量
        /// <summary>
        /// Opened in the constructor and kept open for the object's lifetime until Dispose is
        /// called.
        /// </summary>
        private SqlConnection myConn;
        /// <summary>
        /// Shared by every Exec call. Its Parameters collection is not reset between executions.
        /// </summary>
        private SqlCommand myCmd;
        #endregion

        #region 构造函数
        /// <summary>
        /// 无参数的构造函数，连接数据库
        /// </summary>
        public MsSqlManager()
        {
            // ConnectionStrings returns null for a missing name, so a missing "LocalSqlServer"
            // entry makes the .ConnectionString access throw NullReferenceException.
            ConnectionOpen(ConfigurationManager.ConnectionStrings["LocalSqlServer"].ConnectionString);
        }

        /// <summary>
        /// 一个参数的构造函数，连接数据库
        /// </summary>
        public MsSqlManager(string ConnectionStringsName)
        {
            ConnectionOpen(ConfigurationManager.ConnectionStrings[ConnectionStringsName].ConnectionString);
        }

        /// <summary>
        /// 通过connectionString参数连接数据库
        /// </summary>
        /// <param name="ConnectionString">连接数据库的字符串</param>
        private void ConnectionOpen(string ConnectionString)
        {
            //打开SqlConnection类
            myConn = new SqlConnection(ConnectionString);
            if (myConn.State == ConnectionState.Closed)
            {
                // If the server cannot be reached, Open throws and the exception leaves the
                // constructor.
                myConn.Open();//打开连接
            }

            //打开SqlCommand类
            myCmd = new SqlCommand();
            // The 60-second limit applies to every later execution, because the command object is
            // reused.
            myCmd.CommandTimeout = 60;//设置超时时间
            myCmd.Connection = myConn;//连接数据库   
        }
        #endregion

        #region 内部过程
        /// <summary>
        /// 将SqlDataReader转换为DataTable
        /// </summary>
        /// <param name="dr">需要转换SqlDataReader</param>
        /// <returns>返回DataTable</returns>
        private DataTable ChgDR2DT(SqlDataReader dr)
        {
            // Builds columns from the reader's schema (name and CLR type for each ordinal), then
            // copies every remaining row by ordinal, with DBNull values kept as DBNull. Only the
            // current result set is consumed, which lets ExecCmd_ds and ExecSP_ds call NextResult
            // afterwards. A result set with no rows yields a table with columns only.
            DataTable dt = new DataTable();//建立datatable
            int i;
            for (i = 0; i < dr.FieldCount; i++)//loop through the number of columns
            {
                dt.Columns.Add(new DataColumn(dr.GetName(i), dr.GetFieldType(i)));//get name and type for each column
            }

            while (dr.Read())
            {
                DataRow myrow = dt.NewRow();
                for (i = 0; i < dr.FieldCount; i++)
                {
                    myrow[i] = dr.GetValue(i);//the datarow is indexed by an integer value
                }
                dt.Rows.Add(myrow);
            }

            return dt;
        }

        /// <summary>
        /// 将SqlDataReader转换为DataTable
        /// </summary>
        /// <param name="myReader">需要转换SqlDataReader</param>
        /// <returns>返回含有TableName的DataTable</returns>
        private DataTable ChgDR2DT(SqlDataReader myReader, string TableName)
        {
            // Same as the overload above, except that the table carries the given TableName.
            DataTable myTable = new DataTable(TableName);//建立datatable,并附带它的名称
            int i;
            for (i = 0; i < myReader.FieldCount; i++)//loop through the number of columns
            {
                myTable.Columns.Add(new DataColumn(myReader.GetName(i), myReader.GetFieldType(i)));  //get name and type for each column
            }

            while (myReader.Read())//loops will enumerate the rows
            {
                DataRow myrow = myTable.NewRow();
                for (i = 0; i < myReader.FieldCount; i++)
                {
                    myrow[i] = myReader.GetValue(i);//the datarow is indexed by an integer value
                }
                myTable.Rows.Add(myrow);
            }

            return myTable;
        }
        #endregion

        #region 外部过程
        /// <summary>
        /// Must be called explicitly. The class does not declare IDisposable, so it cannot be used
        /// in a using statement. The shared command is not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (myConn.State == ConnectionState.Open)
            {
                myConn.Close();  //close the connection
            }
            myConn.Dispose();//Releases the resources used by the Connection object.
            GC.SuppressFinalize(this);
        }

        public SqlParameter AddParam(SqlParameter value)
        {
            myCmd.Parameters.Add(value);
            // Returns the parameter just appended at the last index, so the caller can keep it and
            // read its Value after execution.
            return myCmd.Parameters[myCmd.Parameters.Count - 1];
        }

        public void AddParam(SqlParameter[] values)
        {
            // Adds each parameter in array order through the single-parameter overload.
            foreach (SqlParameter param in values)
            {
                AddParam(param);
            }
        }

        public SqlParameter AddParam(string ParameterName, object ParameterValue)
        {
            // This SqlParameter constructor infers the SqlDbType from the value's runtime type.
            SqlParameter myParam = new SqlParameter(ParameterName, ParameterValue);
            myCmd.Parameters.Add(myParam);
            return myCmd.Parameters[myCmd.Parameters.Count - 1];
        }

        public SqlParameter AddParam(string parameterName, SqlDbType sqlDbType)
        {
            // The returned object is the parameter that Add just created, found at the last index.
            myCmd.Parameters.Add(parameterName, sqlDbType);
            return myCmd.Parameters[myCmd.Parameters.Count - 1];
        }

        public SqlParameter AddParam(string parameterName, SqlDbType sqlDbType, int size)
        {
            myCmd.Parameters.Add(parameterName, sqlDbType, size);
            return myCmd.Parameters[myCmd.Parameters.Count - 1];
        }

        public SqlParameter AddParam(string parameterName, SqlDbType sqlDbType, ParameterDirection direction)
        {
            SqlParameter myParam = new SqlParameter(parameterName, sqlDbType);
            // Direction is set before the parameter is added. An Output or ReturnValue direction
            // lets the value be read through the returned object or Params after execution.
            myParam.Direction = direction;
            myCmd.Parameters.Add(myParam);
            return myCmd.Parameters[myCmd.Parameters.Count - 1];
        }

        public SqlParameter AddParam(string parameterName, SqlDbType sqlDbType, int size, ParameterDirection direction)
        {
            SqlParameter myParam = new SqlParameter(parameterName, sqlDbType, size);
            myParam.Direction = direction;
            myCmd.Parameters.Add(myParam);
            return myCmd.Parameters[myCmd.Parameters.Count - 1];
        }

        /// <summary>
        /// Exposes the live collection, for example to read output parameter values after an ExecSP
        /// call.
        /// </summary>
        public SqlParameterCollection Params
        {
            get
            {
                return myCmd.Parameters;
            }
        }

        /// <summary>
        /// Parameters otherwise accumulate across calls, so clear them between unrelated commands.
        /// </summary>
        public void ClearParam()
        {
            myCmd.Parameters.Clear();
        }

        #region 执行String
        public void ExecCmd(string cmd)
        {
            // Any parameters already added are sent along with this text.
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            myCmd.ExecuteNonQuery();
        }

        public object ExecCmd_one(string cmd)
        {
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            // ExecuteScalar returns the first column of the first row, null when there are no
            // rows, and DBNull when that value is SQL NULL.
            return myCmd.ExecuteScalar();
        }

        public bool ExecCmd_oneBool(string cmd)
        {
            // The typed variants pass the raw scalar to ChangeToolBox, which decides how null and
            // DBNull are handled.
            return ChangeToolBox.ToBool(ExecCmd_one(cmd));
        }

        public byte ExecCmd_oneByte(string cmd)
        {
            return ChangeToolBox.ToByte(ExecCmd_one(cmd));
        }

        public DateTime ExecCmd_oneDateTime(string cmd)
        {
            return ChangeToolBox.ToDateTime(ExecCmd_one(cmd));
        }

        public decimal ExecCmd_oneDecimal(string cmd)
        {
            return ChangeToolBox.ToDecimal(ExecCmd_one(cmd));
        }

        public double ExecCmd_oneDouble(string cmd)
        {
            return ChangeToolBox.ToDouble(ExecCmd_one(cmd));
        }

        public Guid ExecCmd_oneGuid(string cmd)
        {
            return ChangeToolBox.ToGuid(ExecCmd_one(cmd));
        }

        public int ExecCmd_oneInt(string cmd)
        {
            return ChangeToolBox.ToInt(ExecCmd_one(cmd));
        }

        public long ExecCmd_oneLong(string cmd)
        {
            return ChangeToolBox.ToLong(ExecCmd_one(cmd));
        }

        public short ExecCmd_oneShort(string cmd)
        {
            return ChangeToolBox.ToShort(ExecCmd_one(cmd));
        }

        public string ExecCmd_oneString(string cmd)
        {
            return ChangeToolBox.ToString(ExecCmd_one(cmd));
        }

        public SqlDataReader ExecCmd_dr(string cmd)
        {
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            // The reader stays open on the shared connection. Unless the connection string enables
            // MARS, it must be closed before any other Exec call on this object.
            return myCmd.ExecuteReader();
        }

        public DataRow ExecCmd_drow(string cmd)
        {
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                // Reads the whole first result set into a table, then keeps only row 0. Any later
                // rows are dropped.
                DataTable dt = ChgDR2DT(myReader);
                if (dt.Rows.Count > 0)
                {
                    DataRow dw = dt.Rows[0];

                    dt.Dispose();
                    myReader.Close();
                    myReader.Dispose();

                    return dw;
                }
                else
                {
                    dt.Dispose();
                    myReader.Close();
                    myReader.Dispose();

                    // An empty result set returns null, not an empty row.
                    return null;
                }
            }
        }

        public DataTable ExecCmd_dt(string cmd)
        {
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                // The using block closes the reader once the table is filled, which frees the
                // connection for the next call.
                return ChgDR2DT(myReader);
            }
        }

        public DataTable ExecCmd_dt(string cmd, string TableName)
        {
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                return ChgDR2DT(myReader, TableName);
            }
        }

        public DataSet ExecCmd_ds(string cmd)
        {
            // Each result set becomes one table in order. A batch that returns no result set still
            // yields one table with no columns, because the do/while reads before it checks
            // NextResult.
            DataSet mySet = new DataSet();
            myCmd.CommandType = CommandType.Text;
            myCmd.CommandText = cmd;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                do
                {
                    mySet.Tables.Add(ChgDR2DT(myReader));
                } while (myReader.NextResult());
                myReader.Close();
                myReader.Dispose();
            }
            return mySet;
        }
        #endregion

        #region 执行SP
        public void ExecSP(string SpName)
        {
            // CommandText holds the procedure name, and parameter names must match the procedure's
            // declared parameters.
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            myCmd.ExecuteNonQuery();
        }

        public object ExecSP_one(string SpName)
        {
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            // Follows the same scalar rules as ExecCmd_one, so it is null when there are no rows.
            return myCmd.ExecuteScalar();
        }

        public bool ExecSP_oneBool(string SpName)
        {
            // Hands the raw scalar to ChangeToolBox, just like the ExecCmd_one typed variants.
            return ChangeToolBox.ToBool(ExecSP_one(SpName));
        }

        public byte ExecSP_oneByte(string SpName)
        {
            return ChangeToolBox.ToByte(ExecSP_one(SpName));
        }

        public DateTime ExecSP_oneDateTime(string SpName)
        {
            return ChangeToolBox.ToDateTime(ExecSP_one(SpName));
        }

        public decimal ExecSP_oneDecimal(string SpName)
        {
            return ChangeToolBox.ToDecimal(ExecSP_one(SpName));
        }

        public double ExecSP_oneDouble(string SpName)
        {
            return ChangeToolBox.ToDouble(ExecSP_one(SpName));
        }

        public Guid ExecSP_oneGuid(string SpName)
        {
            return ChangeToolBox.ToGuid(ExecSP_one(SpName));
        }

        public int ExecSP_oneInt(string SpName)
        {
            return ChangeToolBox.ToInt(ExecSP_one(SpName));
        }

        public long ExecSP_oneLong(string SpName)
        {
            return ChangeToolBox.ToLong(ExecSP_one(SpName));
        }

        public short ExecSP_oneShort(string SpName)
        {
            return ChangeToolBox.ToShort(ExecSP_one(SpName));
        }

        public string ExecSP_oneString(string SpName)
        {
            return ChangeToolBox.ToString(ExecSP_one(SpName));
        }

        public SqlDataReader ExecSP_dr(string SpName)
        {
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            // The returned reader holds the connection until the caller closes it.
            return myCmd.ExecuteReader();
        }

        public DataRow ExecSP_drow(string SpName)
        {
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                // Returns the first row of the procedure's first result set, or null when it has
                // no rows.
                DataTable dt = ChgDR2DT(myReader);
                if (dt.Rows.Count > 0)
                {
                    DataRow dw = dt.Rows[0];

                    dt.Dispose();
                    myReader.Close();
                    myReader.Dispose();

                    return dw;
                }
                else
                {
                    dt.Dispose();
                    myReader.Close();
                    myReader.Dispose();

                    return null;
                }
            }
        }

        public DataTable ExecSP_dt(string SpName)
        {
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                // Copies the first result set only.
                return ChgDR2DT(myReader);
            }
        }

        public DataTable ExecSP_dt(string SpName, string TableName)
        {
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                return ChgDR2DT(myReader, TableName);
            }
        }

        /// <summary>
        /// Collects every result set the procedure returns, one table each in order.
        /// </summary>
        public DataSet ExecSP_ds(string SpName)
        {
            DataSet mySet = new DataSet();
            myCmd.CommandType = CommandType.StoredProcedure;
            myCmd.CommandText = SpName;
            using (SqlDataReader myReader = myCmd.ExecuteReader())
            {
                do
                {
                    mySet.Tables.Add(ChgDR2DT(myReader));
                } while (myReader.NextResult());
                myReader.Close();
                myReader.Dispose();
            }
            return mySet;
        }
        #endregion
        #endregion
    }
}
