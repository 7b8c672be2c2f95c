/*
 * Runs one query against a PostgreSQL database through libnpgsql and writes the result to a CSV
 * file. Its six command-line arguments are host, database, user, password, query and CSV path.
 * Setup must go connection first, then command. Any step returning false prints where the error
 * log lies and ends with exit code 1.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Npgsql;

namespace Elbelor.Libs.Example
{
	/// <summary>
	/// libnpgsql の使用例です。
	/// 引数: host database user password query csvfile
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			libnpgsql lib = new libnpgsql();
			lib.StrDbHost = args[0];
			lib.StrDbName = args[1];
			lib.StrDbUser = args[2];
			lib.StrDbPasswd = args[3];

			bool ret = lib.Create_Connection();
			Console.WriteLine("Create_Connection: " + ret + " (" + lib.GetConnectionString + ")");
			if(!ret) return Fail();

			ret = lib.Create_Command();
			Console.WriteLine("Create_Command: " + ret);
			if(!ret) return Fail();

			DataTable table = new DataTable();
			lib.NpCmd.CommandText = args[4];
			// Fill opens the closed connection itself and closes it again afterwards, so no
			// explicit Open is needed before the query runs.
			new NpgsqlDataAdapter(lib.NpCmd).Fill(table);
			Console.WriteLine("rows: " + table.Rows.Count);

			// As the tests show, both flags true write a header line and put every field in double
			// quotes.
			ret = lib.ExportCsvForm(table.DefaultView, args[5], true, true);
			Console.WriteLine("ExportCsvForm: " + ret + " (" + args[5] + ")");
			if(!ret) return Fail();
			return 0;
		}

		/// <summary>
		/// エラーのタイトルとエラーログの場所を表示します
		/// </summary>
		private static int Fail()
		{
			Console.WriteLine(libnpgsql.STR_ERMSG_TITLE + ": " + Path.Combine(Application.StartupPath, "errlog.xml"));
			return 1;
		}
	}
}
