/*
 * Opens one table at a time through a clsDBFParser, first building a missing file with the
 * subclass's createfile. dbf is pointed at the parser's own array, so values put in dbf before
 * update or add_record are the ones written, and values filled by read_record stay there after
 * close. Each method that takes a path opens the table, makes one parser call and closes it.
 */
using System.IO;

namespace Control.DORREVIK
{
	public abstract class clsDBFParent
	{
		/// <summary>
		/// 基础dbf
		/// </summary>
		public DBF[] dbf = null;

		/// <summary>
		/// DB访问
		/// </summary>
		public clsDBFParser objDBParser = new clsDBFParser();

		/// <summary>
		/// 构建dbf
		/// </summary>
		/// <param name="filepathname"></param>
		public abstract void createfile(string filepathname);

		/// <summary>
		/// 构造函数
		/// </summary>
		public clsDBFParent()
		{
		}

		public void opendbf(string filepathname)
		{
			FileInfo fi = new FileInfo(filepathname);
			if (!fi.Exists)
			{
				createfile(filepathname);
			}
			objDBParser.opendbf(filepathname, false);
			// Arrays are references, so dbf and objDBParser.dbf are the same array.
			this.dbf = objDBParser.dbf;
		}

		public void opendbfRead(string filepathname)
		{
			FileInfo fi = new FileInfo(filepathname);
			if (!fi.Exists)
			{
				createfile(filepathname);
			}
			objDBParser.opendbf(filepathname, true);
			this.dbf = objDBParser.dbf;
		}

		public void close()
		{
			if (this.objDBParser != null) this.objDBParser.close();
		}

		public void update(string path, int recno)
		{
			opendbf(path);
			try
			{
				// Writes every field from dbf[].value over record recno; null values are written
				// as spaces.
				objDBParser.modify_fields(recno);
			}
			finally
			{
				close();
			}
		}

		public void add_record(string path)
		{
			opendbf(path);
			try
			{
				objDBParser.add_record();
			}
			finally
			{
				close();
			}
		}

		public void read_record(string path, int recno)
		{
			opendbf(path);
			try
			{
				objDBParser.read_fields(recno);
				dbf = objDBParser.dbf;
			}
			finally
			{
				close();
			}
		}

		public int getRowCount(string filepathname)
		{
			opendbf(filepathname);
			// The count is the header's record field, not a scan of the records.
			int cnt = objDBParser.dbstr.reCord;
			close();

			return cnt;
		}
	}
}
