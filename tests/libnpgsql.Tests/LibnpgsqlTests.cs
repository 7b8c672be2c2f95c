/*
 * Holds xUnit tests for libnpgsql that need a local PostgreSQL server accepting the credentials in
 * Connectable. They share the errlog.xml file beside the test binary. Each failure test counts log
 * rows first and then checks that exactly one row was appended. Parallel runs are turned off so
 * those counts do not interleave.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elbelor.Libs.Tests
{
	public class LibnpgsqlTests
	{
		private static libnpgsql Connectable()
		{
			libnpgsql lib = new libnpgsql();
			lib.StrDbHost = "localhost";
			lib.StrDbName = "libnpgsql";
			lib.StrDbUser = "libnpgsql";
			lib.StrDbPasswd = "libnpgsql";
			return lib;
		}

		/// <summary>
		/// Reads the whole log fresh from disk on each call; with no file yet it returns an empty
		/// collection, so the first run counts from zero.
		/// </summary>
		private static DataRowCollection LogRows()
		{
			Dataset1 log = new Dataset1();
			string strFileName = Path.Combine(Application.StartupPath, "errlog.xml");
			if(File.Exists(strFileName))
			{
				log.ReadXml(strFileName);
			}
			return log.tblerror.Rows;
		}

		/// <summary>
		/// Asserts that exactly one row was appended and returns it; for example, before = 3
		/// expects 4 rows and returns rows[3].
		/// </summary>
		private static DataRow AddedLogRow(int before)
		{
			DataRowCollection rows = LogRows();
			Assert.Equal(before + 1, rows.Count);
			return rows[before];
		}

		[Fact]
		public void Create_Connection_OpensTheServer()
		{
			libnpgsql lib = Connectable();
			Assert.True(lib.Create_Connection());
			// Port 5432 appears although none was set, so it is the default.
			Assert.Equal("Server=localhost;Database=libnpgsql;User ID=libnpgsql;Password=libnpgsql;Port=5432", lib.GetConnectionString);
		}

		[Fact]
		public void Create_Connection_EmptySettingOrRefusal_ReturnsFalseAndLogs()
		{
			libnpgsql lib = Connectable();
			// An empty password is rejected before any server contact, and "wrong" is then refused
			// by the server; both failures log under the same place name.
			lib.StrDbPasswd = string.Empty;
			int before = LogRows().Count;
			Assert.False(lib.Create_Connection());
			DataRow row = AddedLogRow(before);
			Assert.Equal("Create_Connection", row["basyo"]);
			Assert.StartsWith("接続に必要な情報が設定されていません。", (string)row["msg"]);

			lib.StrDbPasswd = "wrong";
			Assert.False(lib.Create_Connection());
			Assert.Equal("Create_Connection", AddedLogRow(before + 1)["basyo"]);
		}

		[Fact]
		public void Create_Command_BeforeConnection_ReturnsFalseAndLogs()
		{
			libnpgsql lib = Connectable();
			int before = LogRows().Count;
			Assert.False(lib.Create_Command());
			// A failed Create_Command leaves NpCmd null.
			Assert.Null(lib.NpCmd);
			DataRow row = AddedLogRow(before);
			Assert.Equal("Create_Command", row["basyo"]);
			Assert.Equal("コネクションが生成されていません。", row["msg"]);
		}

		[Fact]
		public void Create_Command_RunsTheCallersQuery()
		{
			libnpgsql lib = Connectable();
			Assert.True(lib.Create_Connection());
			Assert.True(lib.Create_Command());
			Assert.Same(lib.NpCon, lib.NpCmd.Connection);

			lib.NpCmd.CommandText = "select @v::integer + 1";
			lib.NpCmd.Parameters.AddWithValue("v", 41);
			// Create_Command does not open the connection, so the test opens and closes it around
			// the query; 41 plus one gives the expected 42.
			lib.NpCon.Open();
			try
			{
				Assert.Equal(42, lib.NpCmd.ExecuteScalar());
			}
			finally
			{
				lib.NpCon.Close();
			}
		}

		[Fact]
		public void WriteErrLog_AppendsRows()
		{
			libnpgsql lib = new libnpgsql();
			int before = LogRows().Count;
			Assert.True(lib.WriteErrLog("first", "one", typeof(InvalidOperationException)));
			Assert.True(lib.WriteErrLog("second", "two", typeof(ArgumentException)));

			DataRowCollection rows = LogRows();
			Assert.Equal(before + 2, rows.Count);
			Assert.Equal("first", rows[before]["basyo"]);
			Assert.Equal("one", rows[before]["msg"]);
			Assert.Equal("System.InvalidOperationException", rows[before]["extype"]);
			Assert.Equal("second", rows[before + 1]["basyo"]);
			Assert.Equal("System.ArgumentException", rows[before + 1]["extype"]);
			Assert.IsType<DateTime>(rows[before + 1]["hiduke"]);
		}

		[Fact]
		public void ExportCsvForm_WritesTheViewInOrder()
		{
			DataTable table = new DataTable();
			table.Columns.Add("id", typeof(int));
			table.Columns.Add("name", typeof(string));
			table.Rows.Add(1, "b");
			table.Rows.Add(2, "a");
			// Sorting by name puts row 2 ("a") before row 1 ("b"), so the expected order proves
			// the export follows the view, not the table.
			DataView view = new DataView(table, null, "name", DataViewRowState.CurrentRows);
			string strFile = Path.GetTempFileName();

			libnpgsql lib = new libnpgsql();
			Assert.True(lib.ExportCsvForm(view, strFile, true, true));
			Assert.Equal(new[] { "\"id\",\"name\"", "\"2\",\"a\"", "\"1\",\"b\"" }, File.ReadAllLines(strFile, Encoding.Default));

			Assert.True(lib.ExportCsvForm(view, strFile, false, false));
			// With both flags false, the output has no header line and no quotes.
			Assert.Equal(new[] { "2,a", "1,b" }, File.ReadAllLines(strFile, Encoding.Default));
			File.Delete(strFile);
		}

		[Fact]
		public void ExportCsvForm_NoColumns_ReturnsFalseAndLogs()
		{
			string strFile = Path.GetTempFileName();
			libnpgsql lib = new libnpgsql();
			int before = LogRows().Count;
			// A view over a table with no columns returns false and adds one log row under
			// ExportCsvForm.
			Assert.False(lib.ExportCsvForm(new DataTable().DefaultView, strFile, true, false));
			Assert.Equal("ExportCsvForm", AddedLogRow(before)["basyo"]);
			File.Delete(strFile);
		}
	}
}
