/*
 * Defines the in-memory shape of the error log: one table, tblerror, with columns hiduke
 * (DateTime), basyo, msg and extype, which the tests read back from errlog.xml.
 */
using System;
using System.Data;

namespace Elbelor.Libs
{
	/// <summary>
	/// エラーログ(errlog.xml)のデータセットです。
	/// </summary>
	public class Dataset1 : DataSet
	{
		//エラーログテーブル
		public DataTable tblerror;

		public Dataset1()
		{
			DataSetName = "Dataset1";
			tblerror = Tables.Add("tblerror");
			tblerror.Columns.Add("hiduke", typeof(DateTime));
			tblerror.Columns.Add("basyo", typeof(string));
			tblerror.Columns.Add("msg", typeof(string));
			tblerror.Columns.Add("extype", typeof(string));
		}
	}
}
