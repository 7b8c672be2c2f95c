/*
 * Wraps a PostgreSQL connection through Npgsql. Callers set host, database, user, password and
 * port, call Create_Connection to build and test the connection string, then call Create_Command
 * to bind NpCmd to the resulting NpCon. ExportCsvForm writes a DataView to a CSV file while a
 * progress form tracks each row. Create_Connection, Create_Command and ExportCsvForm catch their
 * own exceptions, record them through WriteErrLog in errlog.xml beside the executable, and return
 * false instead of throwing.
 */
using System;
using System.IO;
using Npgsql;

namespace Elbelor.Libs
{
	/// <summary>
	/// libnpgsql の概要の説明です。
	/// </summary>
	public class libnpgsql
	{
		private const string STR_CREATECONNECTIONERR_MSG = "接続に必要な情報が設定されていません。サーバ名・データベース名・ユーザー名・パスワードが指定されているか確認してください。";
		private const string STR_NOTCREATECONNECTION_MSG = "コネクションが生成されていません。";
		//CSV で引用符が必要な文字
		private static readonly char[] CSV_QUOTE_CHARS = new char[]{',', '"', '\r', '\n'};

		public static string STR_ERMSG_TITLE = "libnpgsql エラー";

		//接続文字列
		private string _strCon = string.Empty;
		//データベース名
		private string _strDbName = string.Empty;
		//データベースユーザー
		private string _strDbUser = string.Empty;
		//データベースパスワード
		private string _strDbPwd = string.Empty;
		//ホスト名(サーバー名)
		private string _strDbHost = string.Empty;
		//ポート(デフォルト5432)
		private string _strDbPort = "5432";

		//接続文字列取得
		public string GetConnectionString
		{
			// Stays empty until Create_Connection passes its settings check and builds the string.
			get{return _strCon;}
		}
		//データベース名
		public string StrDbName
		{
			get{return _strDbName;}
			set{_strDbName = value;}
		}
		//ホスト名(サーバー名)
		public string StrDbHost
		{
			get{return _strDbHost;}
			set{_strDbHost = value;}
		}
		//データベースユーザー
		public string StrDbUser
		{
			get{return _strDbUser;}
			set{_strDbUser = value;}
		}
		//データベースパスワード
		public string StrDbPasswd
		{
			get{return _strDbPwd;}
			set{_strDbPwd = value;}
		}
		//ポート番号(デフォルトは5432)
		public string StrDbPort
		{
			get{return _strDbPort;}
			set{_strDbPort = value;}
		}

		//コネクション
		public NpgsqlConnection NpCon = null;
		//コマンド
		public NpgsqlCommand NpCmd = null;

		/// <summary>
		/// エラーログファイル出力クラス
		/// </summary>
		/// <param name="strCName">エラー発生クラス名</param>
		/// <param name="strMsg">エラーメッセージ</param>
		/// <param name="exType">例外型</param>
		/// <returns></returns>
		public bool WriteErrLog(string strCName,string strMsg, System.Type exType)
		{
			Dataset1 EL_set = new Dataset1();

			string strFileName = string.Empty;

			// StartupPath may or may not end in a backslash, so the separator is added only when
			// it is missing, to avoid a doubled separator.
			if(System.Windows.Forms.Application.StartupPath.EndsWith("\\"))
			{
				strFileName = System.Windows.Forms.Application.StartupPath + "errlog.xml";
			}
			else
			{
				strFileName = System.Windows.Forms.Application.StartupPath + "\\errlog.xml";
			}

			try
			{
				// Writing the empty dataset first gives ReadXml an existing file to load on the
				// first call.
				if(!System.IO.File.Exists(strFileName))
				{
					EL_set.WriteXml(strFileName);
				}

				// Each call loads the whole log, appends one row and rewrites the whole file, so
				// the log grows by one entry per call.
				EL_set.ReadXml(strFileName);
				System.Data.DataRow newrow = EL_set.tblerror.NewRow();

				newrow["hiduke"] = DateTime.Now;
				newrow["basyo"] = strCName;
				newrow["msg"] = strMsg;
				newrow["extype"] = exType.ToString();
				EL_set.tblerror.Rows.Add(newrow);
				EL_set.WriteXml(strFileName);

				return true;
			}
			catch
			{
				// Any failure, such as an unwritable folder or a null exType, is swallowed here
				// and reported only through the false result.
				return false;
			}
			finally
			{
				EL_set.Dispose();
			}
		}
		/// <summary>
		/// 接続文字列を構築してコネクションを生成します
		/// NpCon 引数なし
		/// </summary>
		/// <returns></returns>
		public bool Create_Connection()
		{
			try
			{
				NpCon = new NpgsqlConnection();

				// Every setting must be non-empty. Port starts as "5432", so it fails this check
				// only if a caller clears it.
				if(_strDbHost == string.Empty ||
					_strDbName == string.Empty ||
					_strDbUser == string.Empty ||
					_strDbPwd == string.Empty ||
					_strDbPort == string.Empty ||
					null == _strDbPort)
				{
					NpCon = null;
					throw new System.NullReferenceException(STR_CREATECONNECTIONERR_MSG);
				}
				// Values are inserted as-is. For example, host db1, database sales, user u,
				// password p and the default port give "Server=db1;Database=sales;User
				// ID=u;Password=p;Port=5432".
				_strCon = "Server=" + _strDbHost;
				_strCon = _strCon + ";Database=" + _strDbName;
				_strCon = _strCon + ";User ID=" + _strDbUser;
				_strCon = _strCon + ";Password=" + _strDbPwd;
				_strCon = _strCon + ";Port=" + _strDbPort;
				
				NpCon.ConnectionString=_strCon;
				// Opening the connection is what proves the server accepts these settings. A
				// refusal lands in the general catch below.
				NpCon.Open();

				//日本語
				NpgsqlCommand command = new NpgsqlCommand("set client_encoding=SJIS;",NpCon);
				command.ExecuteNonQuery();

				return true;
			}
			catch(NullReferenceException exnull)
			{
				WriteErrLog("Create_Connection", exnull.Message, exnull.GetType());
				return false;
			}
			catch(Exception ex)
			{
				WriteErrLog("Create_Connection", ex.Message, ex.GetType());
				return false;
			}
			finally
			{
				// This runs on success as well, so a true result leaves NpCon closed; callers must
				// open it again before NpCmd can execute. If Open throws, NpCon stays non-null.
				if(null != NpCon)NpCon.Close();
			}
		}
		/// <summary>
		/// NpCmd
		/// </summary>
		/// <returns></returns>
		public bool Create_Command()
		{
			try
			{
				// Only checks that Create_Connection passed the settings check, not that the server
				// accepted it or that the connection is open.
				if(NpCon == null)
				{
					throw new System.NullReferenceException(STR_NOTCREATECONNECTION_MSG);
				}
				// The command has no text yet; the caller sets CommandText and parameters
				// afterwards.
				NpCmd = new NpgsqlCommand();
				NpCmd.Connection = NpCon;
				return true;
			}
			catch(NullReferenceException exnull)
			{
				WriteErrLog("Create_Command", exnull.Message, exnull.GetType());
				return false;
			}
			catch(Exception ex)
			{
				WriteErrLog("Create_Command", ex.Message, ex.GetType());
				return false;
			}
		}

		/// <summary>
		/// Writes every row of dv (in view order, with all table columns) as one comma-joined line;
		/// a field containing a comma, quote or newline is quoted, with its quotes doubled.
		/// </summary>
		public bool ExportCsvForm(System.Data.DataView dv,string strFile,bool addCols, bool addQuotation)
		{
			StreamWriter stw = null;
			string strLine = null;
			int count = 0;
			frmProgressBar fpg = new frmProgressBar();

			try
			{
				fpg.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
				fpg.Show();
				System.Windows.Forms.Application.DoEvents();

				// Passing false overwrites any existing file, and Encoding.Default writes in the
				// system's default code page.
				stw = new StreamWriter(strFile, false, System.Text.Encoding.Default);

				fpg.MinValue = 0;
				// The bar counts data rows only; the header line is not included.
				fpg.MaxValue = dv.Count;
				fpg.InitialValueSet();

				if(addCols)
				{
					foreach( System.Data.DataColumn dc in dv.Table.Columns)
					{
						// A field is left bare only when quoting is off and it holds no comma,
						// quote or line break. For example, a"b becomes "a""b".
						if(!addQuotation && dc.ColumnName.IndexOfAny(CSV_QUOTE_CHARS) < 0)
						{
							strLine = strLine + dc.ColumnName + ",";
						}
						else
						{
							strLine = strLine + "\"" + dc.ColumnName.Replace("\"", "\"\"") + "\",";
						}

					}
					// Drops the trailing comma left by the last column.
					strLine = strLine.Substring(0, strLine.Length - 1);
					stw.WriteLine(strLine);
					strLine=string.Empty;
				}
				for(int i = 0; i < dv.Count; i++)
				{
					foreach( System.Data.DataColumn dc in dv.Table.Columns)
					{
						// DBNull values give an empty string through ToString, so null cells
						// become empty fields.
						if(!addQuotation && dv[i].Row[dc].ToString().IndexOfAny(CSV_QUOTE_CHARS) < 0)
						{
							strLine = strLine + dv[i].Row[dc].ToString() + ",";
						}
						else
						{
							strLine = strLine + "\"" + dv[i].Row[dc].ToString().Replace("\"", "\"\"") + "\",";
						}
					}
					strLine = strLine.Substring(0, strLine.Length - 1);
					stw.WriteLine(strLine);
					strLine=string.Empty;

					count = count + 1;
					fpg.PresentValue = count;
					fpg.PresentLocationSet();
					fpg.ShowCounter();
					// DoEvents lets the progress form repaint during the loop, which runs on the
					// UI thread.
					System.Windows.Forms.Application.DoEvents();

				}
				return true;
			}
			catch(Exception ex)
			{
				WriteErrLog("ExportCsvForm", ex.Message, ex.GetType());
				return false;
			}
			finally
			{
				// Closing the writer here flushes any buffered lines even when the export fails
				// partway through.
				if(null != stw)stw.Close();
				fpg.Close();
				fpg.Dispose();
			}

		}
	}
}
