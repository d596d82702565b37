/*
 * Static helpers that reshape DataTable data: drawing a random subset of rows, copying filtered or
 * ranged rows into tables with the source columns, moving one row within a table, and converting
 * between tables and typed object lists by reflection. The row-copying methods start from Clone,
 * or Copy then Clear, so the result keeps the source columns but holds only the chosen rows. Find
 * and FindList work on any IList and take a predicate. The reflection converters match properties
 * to columns by name: a property with no column of the same name is skipped when reading, and
 * every public property becomes a column when writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;

using System.Linq.Expressions;

namespace CoreClassLibrary
{
    /// <summary>
    /// 数据表工具箱
    /// </summary>
    public class DataToolBox
    {
        /// <summary>
        /// 按人打分和随机抽奖的方式从数据表中抽奖
        /// </summary>
        /// <param name="PersonDT">人员信息数据表</param>
        /// <param name="TableKey">数据表的自动ID</param>
        /// <param name="aCount">抽奖数量</param>
        /// <returns></returns>
        public static DataTable MarkAward(DataTable PersonDT, string TableKey, int aCount)
        {
            //-----------------------------------------------
            //准备数据
            //-----------------------------------------------
            DataTable Result = PersonDT.Copy();
            // Copy then Clear leaves Result with the source columns and no rows, so rows copied by
            // column name later always find their target columns.
            Result.Clear();                 //只有表结构没有数据

            //记录表大小
            int DT_Num = PersonDT.Rows.Count;

            // An aCount equal to the row count is allowed and eventually returns every row; a
            // larger count throws before any draw is made.
            if (aCount > DT_Num)
            {
                throw new Exception("抽出人數太多,超過範圍");
            }
            else
            {
                //------------------------------------------
                while (Result.Rows.Count != aCount)
                {
                    //随机下标
                    int rand = CoreClassLibrary.IntToolBox.GetRandom(0, DT_Num - 1, Result.Rows.Count);    //随机

                    //继续验证下标是否存在(判断该用户是否已经被抽取)
                    Int32 iUserID = CoreClassLibrary.ChangeToolBox.ToInt(PersonDT.Rows[rand][TableKey]);
                    // The drawn row's key is read as an Int32 and built into a Select filter
                    // expression, for example "ID=7" for TableKey "ID" and value 7. A row already
                    // in Result is recognised by its key value, not by its index, so drawing the
                    // same row again adds nothing. The key column must hold values
                    // ChangeToolBox.ToInt accepts.
                    string sWhere = TableKey + "=" + iUserID.ToString();

                    //如果没有表示不存在
                    if (Result.Select(sWhere).Length == 0)
                    {
                        // Values are copied column by column from the drawn source row into a
                        // fresh row of Result, which has the same columns because it came from
                        // Copy.
                        DataRow RDR_U = Result.NewRow();
                        foreach (DataColumn dc in PersonDT.Columns)
                        {
                            RDR_U[dc.ColumnName] = PersonDT.Rows[rand][dc.ColumnName];
                        }

                        Result.Rows.Add(RDR_U);
                    }

                    if (Result.Rows.Count == aCount)
                    {
                        break;
                    }
                }
            }
            // Rows appear in the order they were drawn, not in source order.
            return Result;
        }

        /// <summary>
        /// 通过Select筛选符合结果放置到一个新的数据表对象中
        /// </summary>
        /// <param name="dt">原始数据表</param>
        /// <param name="condition">筛选条件</param>
        /// <returns></returns>
        public static DataTable GetNewDataTable(DataTable dt, string condition)
        {
            // Clone copies only the schema, unlike Copy, so newdt starts with no rows.
            DataTable newdt = dt.Clone();  //此规法克隆表结构             
            DataRow[] tmpdrs = dt.Select(condition);  //利用查询结果(结果类型都一样,属于DataRow类型)
            for (int i = 0; i < tmpdrs.Length; i++)
            {
                // ImportRow is used because a DataRow cannot be added to a second table; it copies
                // the row's values and state into newdt.
                newdt.ImportRow(tmpdrs[i]);   //将tmpdrs这些符合条件的行添加到新表中
            }
            return newdt;
        }


        /// <summary>
        /// 取新的DataTable数据表的BeginRow到EndRow行内容
        /// </summary>
        /// <param name="iBeginRow">开始行序号[从1开始]</param>
        /// <param name="iEndRow">结束行序号[从1开始]</param>
        public static DataTable GetNewDataTableRows(DataTable dt, int iBeginRow, int iEndRow)
        {
            DataTable pDT = dt.Clone();
            // Both indexes are 1-based and inclusive, and only the upper bound is checked against
            // Count. With 10 rows, 3..5 imports the rows at indices 2, 3 and 4. If iBeginRow is
            // greater than iEndRow the loop does not run and an empty clone is returned.
            if (dt.Rows.Count < iBeginRow || dt.Rows.Count < iEndRow)
            {
                throw (new Exception("行索引超出范围"));
            }
            else
            {
                for (int iIndex = iBeginRow - 1; iIndex < iEndRow; iIndex++)
                {
                    pDT.ImportRow(dt.Rows[iIndex]);
                }
                return pDT;
            }
        }

        /// <summary>
        /// 获取单条记录
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static T Find<T>(IList<T> list, Predicate<T> match)
        {
            //包含
            if (list != null && list.Count > 0)
            {
                // Items are checked in list order, so the first match is returned.
                foreach (var m in list)
                {
                    if (match(m))
                    {
                        return m;
                    }
                }
            }
            // A null list, an empty list and no match all give default(T): null for reference
            // types and the zero value for value types.
            return default(T);
        }

        /// <summary>
        /// 获取DataRow集合
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static IList<T> FindList<T>(IList<T> list, Predicate<T> match)
        {
            // findList is only created on the first match, so the method returns null rather than
            // an empty list when nothing matches or the input is null or empty. Callers must check
            // for null.
            IList<T> findList = null;
            //包含
            if (list != null && list.Count > 0)
            {
                foreach (var m in list)
                {
                    if (match(m))
                    {
                        if (findList == null) findList = new List<T>();
                        findList.Add(m);
                    }
                }
            }
            return findList;
        }

        /// <summary>
        /// 按Eenter向前或向后移动DataTableRow位置
        /// </summary>
        /// <param name="dt">DataTable数据表</param>
        /// <param name="CurrIndex">当前行Im dex</param>
        /// <param name="OperIndex">操作后的当前行Index</param>
        public static DataTable GetDataRowEnter(DataTable dt, int CurrIndex, int OperIndex)
        {
            // Moving the first row up to -1 or the last row past the end is treated as no move,
            // and the table is returned unchanged.
            if ((CurrIndex == 0 && OperIndex == -1) || (CurrIndex == (dt.Rows.Count - 1) && OperIndex >= dt.Rows.Count))
            {
                return dt;
            }
            else
            {
                // The values are copied into a new row before RemoveAt, so they are kept after the
                // original row leaves the table.
                DataRow DR = dt.NewRow();   //新建一行
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    DR[i] = dt.Rows[CurrIndex][i];     //给新行赋当前行的值
                }
                dt.Rows.RemoveAt(CurrIndex);            //删除当前行
                // OperIndex counts positions after the removal. For rows A,B,C with CurrIndex 0
                // and OperIndex 1, removing A leaves B,C and inserting at 1 gives B,A,C. The table
                // is changed in place, and the same dt instance is returned.
                dt.Rows.InsertAt(DR, OperIndex);        //插入新行
                return dt;
            }
        }

        /// <summary>
        ///  DataTable转IList,要求DataTable的列明与对象列明相同
        /// </summary>
        public static IList<T> DataTableToList<T>(DataTable dt)
        {
            // A null table gives null; a table with no rows gives an empty list.
            if (dt == null)
                return null;
            //创建一个集合对象
            IList<T> list = new List<T>(); //初始化一个List<T>();
            //对象实体的属性集合
            for (int n = 0; n < dt.Rows.Count; n++)
            {
                // T must have a public parameterless constructor, because
                // Activator.CreateInstance(Type) needs one.
                T entity = (T)Activator.CreateInstance(typeof(T));//实例化对象
                //获取“对象实体”的所有属性
                PropertyInfo[] pros = entity.GetType().GetProperties();//反射获取对象实体的所有属性  
                foreach (PropertyInfo item in pros)
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // string.Equals compares names by exact case, and the break below stops at
                        // the first matching column.
                        if (item.Name.Equals(dt.Columns[i].ColumnName)) //注意转换大小写  
                        {
                            if (dt.Rows[n][i] != DBNull.Value)
                            {
                                // Int32, DateTime, String and Boolean values are set by parsing
                                // the cell's text, so a text column holding "12" can fill an int
                                // property.
                                if (item.PropertyType.ToString() == "System.Int32")
                                {
                                    item.SetValue(entity, int.Parse(dt.Rows[n][i].ToString()), null);
                                }
                                if (item.PropertyType.ToString() == "System.DateTime")
                                {
                                    item.SetValue(entity, Convert.ToDateTime(dt.Rows[n][i].ToString()), null);
                                }
                                if (item.PropertyType.ToString() == "System.String")
                                {
                                    item.SetValue(entity, dt.Rows[n][i].ToString(), null);
                                }
                                if (item.PropertyType.ToString() == "System.Boolean")
                                {
                                    item.SetValue(entity, Convert.ToBoolean(dt.Rows[n][i].ToString()), null);
                                }
                                //可空类型及long、decimal、double按其基础类型转换
                                Type valueType = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;
                                // Nullable properties, and long, decimal and double, go through
                                // Convert.ChangeType to their underlying type. For an int?
                                // property and a cell value of 5, this becomes ChangeType(5,
                                // Int32). Property types outside these branches keep their default
                                // value.
                                if (valueType != item.PropertyType || valueType == typeof(long) || valueType == typeof(decimal) || valueType == typeof(double))
                                {
                                    item.SetValue(entity, Convert.ChangeType(dt.Rows[n][i], valueType), null);
                                }
                            }
                            else
                                item.SetValue(entity, null, null);
                            break;
                        }
                    }
                }
                list.Add(entity);
            }
            return list;
        }

        #region DataTable与List转换,使用<linQ>版
        /// <summary>
        /// DataTable转换List
        /// [注意,类中的字段定义，必须与字段名字一致]
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<TResult> ToList<TResult>(DataTable dt) where TResult : class, new()
        {
            //泛型实例化类型（存储类型对象属性）
            List<PropertyInfo> prlist = new List<PropertyInfo>();
            // The list of properties matching columns is built once and reused for every row.
            Type t = typeof(TResult);

            //将TResult中与数据表列同名的对象属性放到prlist中
            Array.ForEach<PropertyInfo>(t.GetProperties(),
                p => { if (dt.Columns.IndexOf(p.Name) != -1) prlist.Add(p); });

            //创建一个List<T>对象
            List<TResult> oblist = new List<TResult>();

            //遍历DataTable中的每一行
            foreach (DataRow row in dt.Rows)
            {
                //新实例
                TResult ob = new TResult();
                // Values are assigned as stored, with no conversion, so each column's DataType
                // must be assignable to its property's type. A mismatch makes SetValue throw. A
                // DBNull cell leaves the value the constructor set.
                prlist.ForEach(p =>
                {
                    //判断当前字段是否为空
                    if (row[p.Name] != DBNull.Value)
                    {
                        //为对象注入对应属性的值
                        p.SetValue(ob, row[p.Name], null);
                    }
                });
                //加入到List中
                oblist.Add(ob);
            }
            return oblist;
        }

        /// <summary>
        /// List转换DataTable（Linq方式）
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="value"></param>
        public static DataTable ToDataTable<TResult>(IEnumerable<TResult> value) where TResult : class
        {
            var pList = new List<PropertyInfo>();
            Type t = typeof(TResult);
            var dt = new DataTable();

            //遍历t的对象属性（created dt.Column）
            Array.ForEach<PropertyInfo>(t.GetProperties(), p =>
            {
                // Nullable<T> is unwrapped because DataColumn does not accept nullable types; an
                // int? property becomes an Int32 column.
                pList.Add(p);
                //生成dataTable的列。
                dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            });

            //遍历value的元素
            foreach (TResult item in value)
            {
                // Null property values are written as DBNull.Value, which fits any column type. An
                // empty sequence yields a table with columns and no rows.
                var row = dt.NewRow();
                //遍历pList（生成的字段属性），通过get得到item的每一个属性，将值赋值与item的对应行
                pList.ForEach(p => row[p.Name] = p.GetValue(item, null) ?? DBNull.Value);
                dt.Rows.Add(row);
            }
            //返参
            return dt;
        }
        #endregion

    }
}
