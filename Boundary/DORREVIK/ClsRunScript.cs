/*
 * Runs SQL text against a database through a ClsDataConnect. RunSqlFile and RunEncryptSqlFile read
 * a script file, split it into batches at separator lines and run every batch inside one
 * transaction. RunEncryptSqlFile also passes the file text through ClsEncryptionFile.Decrypt first
 * and drops comment lines. The three RunDiffCommSQL methods send fixed drop and create statements
 * for SQL Server, Oracle and MySQL. Only the SQL Server method wraps its statements in a
 * transaction and picks its view text by server major version.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using DBAccess.EAI;
using Boundary.EAI;

namespace Boundary.DORREVIK
{
	public class ClsRunScript
	{
		/// <summary>
		/// Returns false only when the file is missing. If a batch fails, it rolls back, logs and
		/// rethrows, so a failing script never returns false. Example: lines "A", "GO", "B" give
		/// the batches "A\r\n" and "B\r\n".
		/// </summary>
		public static bool RunSqlFile(string varFileName,ClsDataConnect objDataConnect)
		{
			ArrayList aCmd = new ArrayList();

			if (!File.Exists(varFileName))
			{
				ClsFormInfo.LogInfo("文件不存在");
				return false;
			}

			StreamReader sr = new StreamReader(varFileName,Encoding.Default);
			string CmdStr = "";
			string szline = "";
			// Peek returns -1 at end of stream, so the loop ends once every line has been read.
			while (sr.Peek()>-1)
			{
				szline = sr.ReadLine();
				// Only truly empty lines are skipped; lines of whitespace are still appended to
				// the current batch.
				if (szline == "")
					continue;
				// Trim and ToUpper make the match whitespace- and case-tolerant, so " go " also
				// closes a batch.
				if (szline.Trim().ToUpper()!="GO")
				{
					CmdStr = CmdStr + szline;
					CmdStr = CmdStr + "\r\n";
				}
				else
				{
					// Batches are added even when empty, so two adjacent GO lines, or a GO on the
					// first line, pass an empty string to DataExecute.
					aCmd.Add(CmdStr);
					CmdStr = "";
				}
			}
			// Text after the last GO line is the last batch.
			if (CmdStr.Trim().Length > 0)
				aCmd.Add(CmdStr);
			sr.Close();
				
			// Every batch shares this transaction, so the first exception undoes the batches that
			// already ran.
			objDataConnect.BeginTrans();
			try
			{
				foreach (string cmd in aCmd)
				{
					objDataConnect.DataExecute(cmd);
				}					
			}
			catch(Exception err)
			{
				objDataConnect.RollBackTrans();
                ClsFormInfo.LogError(err);
				throw err;
			}
			// Reached only when every batch ran without throwing.
			objDataConnect.CommitTrans();
			return true;
		}
		/// <summary>
		/// 执行存储过程文件
		/// </summary>
		/// <param name="varFileName"></param>
		/// <param name="objDataConnect"></param>
		/// <returns></returns>
		public static bool RunEncryptSqlFile(string varFileName,ClsDataConnect objDataConnect)
		{
			// Unlike RunSqlFile, this reads the whole file at once, decrypts it, skips comment
			// lines and accepts four separators. It reports every failure as a false return with a
			// message instead of throwing.
			ArrayList aCmd = new ArrayList();

			if (!File.Exists(varFileName))
			{
				ClsFormInfo.ShowError(null,"文件不存在");
				ClsFormInfo.LogInfo(varFileName);
				return false;
			}

			StreamReader sr = new StreamReader(varFileName,Encoding.Default);
			string wholetxt= string.Empty;
			// A read error is shown and gives false; the finally block closes the reader on both
			// paths.
			try
			{
				wholetxt = sr.ReadToEnd();

			}
			catch(Exception error)
			{
				ClsFormInfo.ShowError(null,error.Message);
				return false;
			}
			finally
			{
				sr.Close();
			}

			//解密
			string deWholetxt=string.Empty;
			// An empty file skips decryption, so deWholetxt stays empty, no batches are built and
			// the transaction below commits with nothing run.
			if(wholetxt.Length>0)
			{
				DBAccess.EAI.ClsEncryptionFile encryptFile = new DBAccess.EAI.ClsEncryptionFile();
				deWholetxt = encryptFile.Decrypt(wholetxt);
			}

			string CmdStr = "";
			string szline = "";
			using (StringReader sre = new StringReader(deWholetxt))
			{
				// StringReader.ReadLine returns null after the last line, which ends the loop.
				while ((szline = sre.ReadLine()) != null)
				{
					if (szline == "") 
						continue;

					// Only lines that start with "--" after trimming are dropped; a "--" comment
					// after code on the same line stays in the batch.
					if (szline.Trim().IndexOf("--") == 0)
						continue;

					// The match is case-sensitive against exactly four forms, so a line "Go" is
					// not a separator and is appended to the batch as SQL.
					if (szline.Trim() != "GO" && szline.Trim()!="go" 
						&& szline.Trim() != "/--gogo" && szline.Trim() != "/--GOGO")
					{
						CmdStr = CmdStr + szline;
						CmdStr = CmdStr + "\r\n";
					}
					else
					{
						// Adjacent separators therefore never produce empty batches here.
						if(CmdStr.Trim().Length>0)
							aCmd.Add(CmdStr);
						CmdStr = "";
					}
				}
				// Text after the last separator is the last batch.
				if(CmdStr.Trim().Length>0)
					aCmd.Add(CmdStr);
			}
			bool executed = false;
			objDataConnect.BeginTrans();
			try
			{
				foreach (string cmd in aCmd)
				{
					// DataExecute2 signals failure by returning false rather than throwing; that
					// path rolls back and returns false without logging.
					executed = objDataConnect.DataExecute2(cmd);
					if(!executed)
					{
						objDataConnect.RollBackTrans();
						return false;
					}
				}					
				// The commit is inside the try, so an exception while committing also leads to a
				// rollback and a false result.
				objDataConnect.CommitTrans();
			}
			catch(Exception err)
			{
				objDataConnect.RollBackTrans();
				ClsFormInfo.LogError(err);
				ClsFormInfo.ShowError(null,err.Message);
				return false;
			}
			
			return true;
		}
		/// <summary>
		/// 2005数据库执行SQL语句
		/// </summary>
		/// <param name="objDataConnect"></param>
		/// <returns></returns>
		public static bool RunDiffCommSQL(ClsDataConnect objDataConnect)
		{
			// Returns false before touching the database when the version can't be read or its
			// major part isn't an integer. Otherwise it drops and re-creates each object in one
			// transaction and returns false after rolling back on the first exception.
			string runsql="";
			string serverversion="";
			System.Data.DataSet dstmp = null;
			// The product version is dotted text; for example "9.00.1399.06" splits to "9", which
			// parses to 9.
			dstmp = objDataConnect.DataQuery("select serverproperty('productversion')");
			if(dstmp!=null && dstmp.Tables.Count>0 && dstmp.Tables[0].Rows.Count>0)
				serverversion = dstmp.Tables[0].Rows[0][0].ToString();
			else
				return false;

			//去除后续小数点
			string[] splitver=serverversion.Split('.');
			serverversion = splitver[0];

			int sversionid=0;
			try
			{
				sversionid=int.Parse(serverversion);
			}
			catch
			{
				// A non-numeric major version ends the method before any transaction is opened.
				return false;
			}
			objDataConnect.BeginTrans();
			try
			{
			//-----------v_QR_messages  ------
			runsql=  "\tif exists(select 1 from sysobjects where name = 'v_QR_messages ')\r\n"+
				"\tdrop view v_QR_messages";
			// DataExecute throws when a statement fails, so the first failure rolls everything back.
			objDataConnect.DataExecute(runsql);
			
            // Both branches give the view the same four columns. Above major version 8 it reads
            // sys.messages for language_id 2052; otherwise it renames the older columns of
            // master.dbo.sysmessages to Message_id, severity, language_id and text.
            if (sversionid > 8)
				runsql=		"\t\tcreate view v_QR_messages   WITH ENCRYPTION as\r\n"+
					"\tselect   Message_id,severity,language_id,text\r\n "+
					"\t  from sys.messages  where language_id=2052";
			else
				runsql=		"\t\tcreate view v_QR_messages  WITH ENCRYPTION as\r\n"+
					"\tselect  error as Message_id,severity,msglangid as language_id,description as text\r\n "+
					"\t  from master.dbo.sysmessages";
			objDataConnect.DataExecute(runsql);

            //------------pr_QR_KEY------------
            runsql = "\t if exists(select 1 from sysobjects where name = 'pr_QR_KEY')\r\n" +
            "\tdrop PROCEDURE pr_QR_KEY ";
            objDataConnect.DataExecute(runsql);

            // When executed, pr_QR_KEY drops and re-creates t_QR_grant with a single row whose
            // code is 'Key'. It also drops the trigger tr_QR_ScanInfo if that trigger exists.
            runsql = "\tcreate PROCEDURE pr_QR_KEY \r\nWITH ENCRYPTION \r\nAS\r\nBEGIN\r\n" +
                "\tif exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[t_QR_grant]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)\r\n" +
                "\t\tdrop table [dbo].t_QR_grant\r\n\t\r\n\r\n" +
                "\tCREATE TABLE [dbo].t_QR_grant (\r\n" +
                "\t\t[code] [varchar] (32),\r\n" +
                "\t\t[KeyValue] [varchar] (255)\r\n" +
                "\t) ON [PRIMARY]\r\n\t\r\n" +
                "\tinsert into t_QR_grant(code,KeyValue)values('Key','YOUR_GRANT_KEY')\r\n\t\r\n" +
                "\tif exists(select 1 from sysobjects where name = 'tr_QR_ScanInfo')\r\n" +
                "\t\tdrop TRIGGER tr_QR_ScanInfo\r\n" +
                "END ";
            objDataConnect.DataExecute(runsql);
            // Running the procedure straight after creating it applies those table and trigger
            // changes inside this same transaction.
            runsql = "\texec pr_QR_KEY ";
            objDataConnect.DataExecute(runsql);
            //------------fun_getPYShort------------
            runsql = "\t if exists (select * from sysobjects where id=object_id('dbo.fun_getPYShort'))\t\r\n" +
            "\tdrop function dbo.fun_getPYShort ";
            objDataConnect.DataExecute(runsql);

            // Walks the string one character at a time. Characters with code points from 19968 to
            // 40869 (19968+20901) are mapped to a letter. Under the Chinese_PRC_CS_AS_KS_WS
            // collation, the first letter in A–Z order whose boundary character sorts at or after
            // the input character is taken. The table has 23 rows, with none for I, U or V. Other
            // characters are copied, so "ab1" returns "ab1".
            runsql = "\t create function fun_getPYShort(@str nvarchar(4000))\r\n" +
            "\treturns nvarchar(4000)\r\n" +
            "as\r\n" +
            "begin\r\n" +
            "\tdeclare @word nchar(1),@PY nvarchar(4000)\r\n" +
            "\t\r\n" +
            "\tset @PY=''\r\n" +
            "\twhile len(@str)>0\r\n" +
            "\tbegin\r\n" +
            "\t\tset @word=left(@str,1)\r\n" +
            "\t\t--如果非汉字字符，返回原字符\r\n" +
            "\t\tset @PY=@PY+\r\n" +
            "\t\t(case when unicode(@word) between 19968 and 19968+20901\r\n" +
            "\t\t\tthen\r\n" +
            "\t\t\t(\r\n" +
            "\t\t\t\tselect top 1 PY from \r\n" +
            "\t\t\t\t(\r\n" +
            "\t\t\t\t\tselect 'A' as PY,N'骜' as word\r\n" +
            "\t\t\t\t\tunion all select 'B',N'簿'\r\n" +
            "\t\t\t\t\tunion all select 'C',N'错'\r\n" +
            "\t\t\t\t\tunion all select 'D',N'鵽'\r\n" +
            "\t\t\t\t\tunion all select 'E',N'樲'\r\n" +
            "\t\t\t\t\tunion all select 'F',N'鳆'\r\n" +
            "\t\t\t\t\tunion all select 'G',N'腂'\r\n" +
            "\t\t\t\t\tunion all select 'H',N'夻'\r\n" +
            "\t\t\t\t\tunion all select 'J',N'攈'\r\n" +
            "\t\t\t\t\tunion all select 'K',N'穒'\r\n" +
            "\t\t\t\t\tunion all select 'L',N'鱳'\r\n" +
            "\t\t\t\t\tunion all select 'M',N'旀'\r\n" +
            "\t\t\t\t\tunion all select 'N',N'桛'\r\n" +
            "\t\t\t\t\tunion all select 'O',N'沤'\r\n" +
            "\t\t\t\t\tunion all select 'P',N'曝'\r\n" +
            "\t\t\t\t\tunion all select 'Q',N'囕'\r\n" +
            "\t\t\t\t\tunion all select 'R',N'鶸'\r\n" +
            "\t\t\t\t\tunion all select 'S',N'蜶'\r\n" +
            "\t\t\t\t\tunion all select 'T',N'箨'\r\n" +
            "\t\t\t\t\tunion all select 'W',N'鹜'\r\n" +
            "\t\t\t\t\tunion all select 'X',N'鑂'\r\n" +
            "\t\t\t\t\tunion all select 'Y',N'韵'\r\n" +
            "\t\t\t\t\tunion all select 'Z',N'咗'\r\n" +
            "\t\t\t\t)T\r\n" +
            "\t\t\t\twhere word>=@word collate Chinese_PRC_CS_AS_KS_WS\t \r\n" +
            "\t\t\t\torder by PY ASC\r\n" +
            "\t\t\t) \r\n" +
            "\t\t\telse @word \r\n" +
            "\t\tend\r\n" +
            "\t\t) \r\n" +
            "\t\tset @str=right(@str,len(@str)-1) \r\n" +
            "\tend \r\n" +
            "\treturn @PY \r\n" +
            "end  ";
            objDataConnect.DataExecute(runsql);

            runsql = "\t if exists (select * from sysobjects where id=object_id('dbo.fun_modulo'))\t\r\n" +
            "\tdrop function dbo.fun_modulo ";
            objDataConnect.DataExecute(runsql);

            // Returns 0 when @num2 is 0. Otherwise the cast to int truncates the quotient toward
            // zero: 7.5 and 2 give 3.75 → 3 → 7.5 - 6 = 1.5, and -7 and 2 give -3.5 → -3 → -7 + 6
            // = -1, so the sign follows @num1.
            runsql = "\t create function fun_modulo(@num1 numeric(14,4),@num2 numeric(14,4))\r\n" +
            "\treturns numeric(14,4)\r\n" +
            "WITH ENCRYPTION \r\n" +
            "as\r\n" +
            "begin\r\n" +
            "\tdeclare @remainder  numeric(14,4)\r\n" +
            "\tset @remainder =0 \r\n" +
            "\tif (@num2=0)\r\n" +
            "\t\treturn @remainder\r\n" +
            "\tset @remainder = @num1- cast(@num1/@num2 as int)*@num2\r\n" +
            "\treturn @remainder\t\r\n" +
            "end  ";
            objDataConnect.DataExecute(runsql);
			
            //------------fun_getPYShort------------
            runsql = "\t if exists (select * from sysobjects where id=object_id('dbo.fun_getPYShort'))\t\r\n"+
			"\tdrop function dbo.fun_getPYShort ";
			objDataConnect.DataExecute(runsql);

			runsql = "\t create function fun_getPYShort(@str nvarchar(4000))\r\n" +
			"\treturns nvarchar(4000)\r\n" +
			"as\r\n" +
			"begin\r\n" +
			"\tdeclare @word nchar(1),@PY nvarchar(4000)\r\n"+
			"\t\r\n"+
			"\tset @PY=''\r\n"+
			"\twhile len(@str)>0\r\n" +
			"\tbegin\r\n" +
			"\t\tset @word=left(@str,1)\r\n"+
			"\t\t--如果非汉字字符，返回原字符\r\n"+
			"\t\tset @PY=@PY+\r\n"+
			"\t\t(case when unicode(@word) between 19968 and 19968+20901\r\n"+
			"\t\t\tthen\r\n"+
			"\t\t\t(\r\n"+
			"\t\t\t\tselect top 1 PY from \r\n"+
			"\t\t\t\t(\r\n"+
			"\t\t\t\t\tselect 'A' as PY,N'骜' as word\r\n" +
			"\t\t\t\t\tunion all select 'B',N'簿'\r\n" +
			"\t\t\t\t\tunion all select 'C',N'错'\r\n" +
			"\t\t\t\t\tunion all select 'D',N'鵽'\r\n" +
			"\t\t\t\t\tunion all select 'E',N'樲'\r\n" +
			"\t\t\t\t\tunion all select 'F',N'鳆'\r\n" +
			"\t\t\t\t\tunion all select 'G',N'腂'\r\n" +
			"\t\t\t\t\tunion all select 'H',N'夻'\r\n" +
			"\t\t\t\t\tunion all select 'J',N'攈'\r\n" +
			"\t\t\t\t\tunion all select 'K',N'穒'\r\n" +
			"\t\t\t\t\tunion all select 'L',N'鱳'\r\n" +
			"\t\t\t\t\tunion all select 'M',N'旀'\r\n" +
			"\t\t\t\t\tunion all select 'N',N'桛'\r\n" +
			"\t\t\t\t\tunion all select 'O',N'沤'\r\n" +
			"\t\t\t\t\tunion all select 'P',N'曝'\r\n" +
			"\t\t\t\t\tunion all select 'Q',N'囕'\r\n" +
			"\t\t\t\t\tunion all select 'R',N'鶸'\r\n" +
			"\t\t\t\t\tunion all select 'S',N'蜶'\r\n" +
			"\t\t\t\t\tunion all select 'T',N'箨'\r\n" +
			"\t\t\t\t\tunion all select 'W',N'鹜'\r\n" +
			"\t\t\t\t\tunion all select 'X',N'鑂'\r\n" +
			"\t\t\t\t\tunion all select 'Y',N'韵'\r\n" +
			"\t\t\t\t\tunion all select 'Z',N'咗'\r\n" +
			"\t\t\t\t)T\r\n" +
			"\t\t\t\twhere word>=@word collate Chinese_PRC_CS_AS_KS_WS\t \r\n" +
			"\t\t\t\torder by PY ASC\r\n" +
			"\t\t\t) \r\n" +
			"\t\t\telse @word \r\n" +
			"\t\tend\r\n" +
			"\t\t) \r\n" +
			"\t\tset @str=right(@str,len(@str)-1) \r\n" +
			"\tend \r\n" +
			"\treturn @PY \r\n" +
			"end  ";
			objDataConnect.DataExecute(runsql);
			// SQL Server DDL takes part in the transaction, so a failure anywhere above rolls back
			// every drop and create together.
			objDataConnect.CommitTrans();
			}
			catch(Exception error)
			{
				objDataConnect.RollBackTrans();
				ClsFormInfo.LogError(error);
				ClsFormInfo.ShowError(null,error.Message);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Oracle数据库执行SQL语句
		/// </summary>
		/// <param name="objDataConnect"></param>
		/// <returns></returns>
		public static bool RunDiffCommSQL_Oracle(ClsDataConnect objDataConnect)
		{
			// No transaction is opened here; each statement runs on its own. If the second
			// statement fails, the first function stays created. CREATE OR REPLACE lets a rerun
			// overwrite existing functions without a separate drop.
			string runsql="";
			try
			{
				runsql = "\tcreate or replace function len wrapped \r\n" +
				"a000000\r\n" +
				"354\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"8\r\n" +
				"cf ce\r\n" +
				"RSPil+NEmiLShlGZYWzn/nD6QGUwg0xKLcsVfHSiWE6UeN/94BTgFpUuVulgwHYrG9/btdCy\r\n" +
				"GpTjge2YA8HFtwhcpc80aN3AluhW81ZT8HtjzCgc8itcq4IYGkptXsUqBWCs2l6RUqYw1Lvy\r\n" +
				"N3duAFazgB32TjAVIjS9Q+bdndkUsyW/+v7YcYM3UIZzJmu/7CBlim/c+2Xp\r\n" +
				"/ ";
				// A failure here skips the second statement and goes straight to the catch block.
				objDataConnect.DataExecute(runsql);

				runsql = "\tCREATE OR REPLACE FUNCTION fun_getPYShort wrapped \r\n" +
				"a000000\r\n" +
				"354\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"abcd\r\n" +
				"8\r\n" +
				"af5 2e6\r\n" +
				"VU7+UUzRFF1oGHjKhLM/PugVvU4wg/A8cgz9NY5bpUFO6jQFyahaCSMlo0WhyddnZZhHfuRS\r\n" +
				"KTw8dXcPLX8lqzTDL6ppROlNH5YA0mmeYu1UPlooUQfmbQBCL4bpL68MKGPNa1d/9PRjgR7e\r\n" +
				"nHi71xeLLZly3G11xqQ1c4bvP99e9RLD0Q8WOUwPVD5gcWmwbAu9DBkhoWWWYv37nlTFUCnG\r\n" +
				"bon2oZ/zy2AVOAMuluSNHDSUIg/ntDIlM+kJPoAjox7AkeQnLgvMPK/pDmG4vt+iQMvOjVqY\r\n" +
				"GGxTcBg60R8Acc4+hANZ2w1MVa+fFAgYb97eoWWz7mwn/io+KVdI62OjBRPcJiXMQ/qjJ+Mw\r\n" +
				"42boGVgFdxZT63FwaULWdLdW8yDyvhA+Q/h+bGoMfLMRWCuWGUlJ+n0q0jq3/J59VRddNJrb\r\n" +
				"/x19dkHKwRbWkAdQWPk3bg9sitI1Fz8crQpbtPpnF3NswIcXLesokLcohTEY4Elt+KeA/2gs\r\n" +
				"il0OA1v4YfFq/6b1l9qFk6pGkDV9zyMdu8co2oRQWL7Qbh+aS4J0kEM+XTRMFf/n9d9g9wM8\r\n" +
				"bZB6+eKZhTEZav8W9WHZhTHNav8LfXq6YP+7IZ+eziQA6f8f9JB/fVlV6f/GSIqOa07PLDPX\r\n" +
				"1P+2fc8QAm6G9tLNPvWfePfHRamQvX1W/6gXkkmf8lwHs6pe+SoYkHIw2838A2WFDT0XlSPe\r\n" +
				"MnQ0UjkLBDZe\r\n" +
				"\r\n" +
				"/ ";
				objDataConnect.DataExecute(runsql);

			}
			catch(Exception error)
			{
				ClsFormInfo.LogError(error);
				ClsFormInfo.ShowError(null,error.Message);
				return false;
			}
			return true;
		}
		/// <summary>
		/// MYSql数据库执行SQL语句
		/// </summary>
		/// <param name="objDataConnect"></param>
		/// <returns></returns>
		public static bool RunDiffCommSQL_MySQL(ClsDataConnect objDataConnect)
		{
			// Drops and creates len and fun_getPYShort with no transaction; DROP FUNCTION IF
			// EXISTS succeeds when the function is absent. Statements run in order and stop at the
			// first exception, leaving the earlier ones applied.
			string runsql="";
			try
			{
				runsql = "\t DROP FUNCTION IF EXISTS len ";
				objDataConnect.DataExecute(runsql);
				// DELIMITER is a command of the mysql client and not SQL, so this text works only
				// if DataExecute handles it before sending.
				runsql = "\tDELIMITER //  \r\n" +
				"CREATE FUNCTION len(in_String  VARCHAR(300)) \r\n" +
				"RETURNS integer\r\n" +
				"BEGIN  \r\n" +
				"   return Length(in_String);\r\n" +
				"END//\r\n" +
				"DELIMITER ;   ";
				objDataConnect.DataExecute(runsql);


				//------------fun_getPYShort------------
				runsql = "\tDROP FUNCTION IF EXISTS fun_getPYShort ";
				// The create below repeats the letter-table lookup, calling the len function
				// created just above.
				objDataConnect.DataExecute(runsql);

				runsql = "\t DELIMITER //  \r\n" +
				"create function fun_getPYShort(instr nvarchar(4000))\r\n" +
				"\treturns nvarchar(4000)\r\n" +
				"begin\r\n" +
				"\tdeclare inword nchar(1);\r\n"+
				"    declare inPY nvarchar(4000);\r\n"+
				"\t\r\n"+
				"\tset inPY='';\r\n"+
				"\twhile len(instr)>0\r\n" +
				"\tbegin\r\n" +
				"\t\tset inword=left(instr,1)\r\n"+
				"\t\t--如果非汉字字符，返回原字符\r\n"+
				"\t\tset inPY=inPY+\r\n"+
				"\t\t(case when unicode(inword) between 19968 and 19968+20901\r\n"+
				"\t\t\tthen\r\n"+
				"\t\t\t(\r\n"+
				"\t\t\t\tselect top 1 PY from \r\n"+
				"\t\t\t\t(\r\n"+
				"\t\t\t\t\tselect 'A' as PY,N'骜' as word\r\n" +
				"\t\t\t\t\tunion all select 'B',N'簿'\r\n" +
				"\t\t\t\t\tunion all select 'C',N'错'\r\n" +
				"\t\t\t\t\tunion all select 'D',N'鵽'\r\n" +
				"\t\t\t\t\tunion all select 'E',N'樲'\r\n" +
				"\t\t\t\t\tunion all select 'F',N'鳆'\r\n" +
				"\t\t\t\t\tunion all select 'G',N'腂'\r\n" +
				"\t\t\t\t\tunion all select 'H',N'夻'\r\n" +
				"\t\t\t\t\tunion all select 'J',N'攈'\r\n" +
				"\t\t\t\t\tunion all select 'K',N'穒'\r\n" +
				"\t\t\t\t\tunion all select 'L',N'鱳'\r\n" +
				"\t\t\t\t\tunion all select 'M',N'旀'\r\n" +
				"\t\t\t\t\tunion all select 'N',N'桛'\r\n" +
				"\t\t\t\t\tunion all select 'O',N'沤'\r\n" +
				"\t\t\t\t\tunion all select 'P',N'曝'\r\n" +
				"\t\t\t\t\tunion all select 'Q',N'囕'\r\n" +
				"\t\t\t\t\tunion all select 'R',N'鶸'\r\n" +
				"\t\t\t\t\tunion all select 'S',N'蜶'\r\n" +
				"\t\t\t\t\tunion all select 'T',N'箨'\r\n" +
				"\t\t\t\t\tunion all select 'W',N'鹜'\r\n" +
				"\t\t\t\t\tunion all select 'X',N'鑂'\r\n" +
				"\t\t\t\t\tunion all select 'Y',N'韵'\r\n" +
				"\t\t\t\t\tunion all select 'Z',N'咗'\r\n" +
				"\t\t\t\t)T\r\n" +
				"\t\t\t\twhere word>=inword \r\n" +
				"\t\t\t\torder by PY ASC\r\n" +
				"\t\t\t) \r\n" +
				"\t\t\telse inword \r\n" +
				"\t\tend\r\n" +
				"\t\t) \r\n" +
				"\t\tset instr=right(instr,len(instr)-1) \r\n" +
				"\tend \r\n" +
				"\treturn inPY \r\n" +
				"end //\r\n" + 
				"DELIMITER ;  \r\n " ;
				objDataConnect.DataExecute(runsql);
			}
			catch(Exception error)
			{
				ClsFormInfo.LogError(error);
				ClsFormInfo.ShowError(null,error.Message);
				return false;
			}
			return true;
		}
	}
}
