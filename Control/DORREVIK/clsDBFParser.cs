/*
 * Reads and writes DBF table files in place through one open FileStream, encoding all text as
 * GB2312. opendbf parses the 32-byte header and the field descriptors into dbstr and dbf, and
 * every later call computes byte offsets from them: a record starts at ldb + lrd*row, its first
 * byte is a flag, and each field sits at its addr inside it. Whole-record calls move values
 * between dbf[].value and the file, cut to the field width and padded with spaces. Per-field calls
 * read or write single columns. opendbf must come first, and add_record depends on add_first
 * leaving the stream at the new record's first field.
 */
using System;
using System.IO;
using System.Text;

namespace Control.DORREVIK
{
	public class clsDBFParser
	{
		/// <summary>
		/// Caps how many field descriptors opendbf reads. dbf is sized from it when the parser is
		/// built, so changing it later does not resize an existing parser's array.
		/// </summary>
		public static int MAX_FIELD_NUM = 28;
		public DBFstr dbstr;
		public DBF[] dbf = new DBF[MAX_FIELD_NUM];
		private FileStream file=null;

		/// <summary>
		/// Names and values all go through this encoding, so widths and truncation count encoded
		/// bytes, not characters: a width of 4 holds two double-byte characters.
		/// </summary>
		public System.Text.Encoding useEncoding = System.Text.Encoding.GetEncoding("gb2312");

		/// <summary>
		/// Record buffer shared by read_fields and read_current_fields; each read overwrites it.
		/// </summary>
		byte[] tempdata = new byte[1024];

		public clsDBFParser()
		{
		}

		/**
		 * @description open a dbf database
		 * @param $filepath$      a full filepath  such as  "f:\pde\data\GB_DEP.dbf"
		 */
		public int opendbf(string path,bool openreadonly)
		{
            if(openreadonly)
			{
				file = new FileStream(path,FileMode.Open,FileAccess.Read);
			}
			else
			{
				file = new FileStream(path,FileMode.Open,FileAccess.ReadWrite);
			}
			
			file.Seek(0,System.IO.SeekOrigin.Begin);
			// Header bytes 0-3 hold a version byte and the last-update date as year, month and
			// day.
			dbstr.DBF3 = (byte)file.ReadByte();
			dbstr.date_n = (byte)file.ReadByte();
			dbstr.date_y = (byte)file.ReadByte();
			dbstr.date_r = (byte)file.ReadByte();
			int i;
			byte[] temp = new byte[4];
			for(i=0;i<4;i++)
			{
				temp[i] = (byte)this.file.ReadByte();
			}
			int tt;
			// Little-endian record count from bytes 4-7: bytes 03 01 00 00 give 3 + 256 = 259.
			tt = temp[0]+temp[1]*256+temp[2]*65536+temp[3]*65536*256;
			dbstr.reCord = tt;
			for(i=0;i<4;i++)
			{
				temp[i] = (byte)file.ReadByte();
			}
			
			// Bytes 8-9 are the header length, which is where the first record starts. Bytes 10-11
			// are the record length, including the flag byte.
			tt = temp[0]+temp[1]*256;//LDB
			dbstr.ldb = (Int16)tt;
			
			tt = temp[2]+temp[3]*256;//LRD
			dbstr.lrd = (Int16)tt;
			// The record buffer grows to fit a record longer than 1024 bytes, so read_fields never
			// reads past it.
			if(dbstr.lrd > tempdata.Length)
			{
				tempdata = new byte[dbstr.lrd];
			}

			byte[] tdat = new byte[18];
			// Field offsets are recomputed from the widths, not read from the descriptors, and
			// addr starts at 1 to skip the flag byte. The loop stops once the widths fill the
			// record: widths 10 and 20 with lrd 31 give addr 1, 11 and 31, so two fields are read.
			int addr = 1;
			int k = 0;
			for(i=0;i <MAX_FIELD_NUM;i++)
			{
				if(addr >= this.dbstr.lrd)
					break;
				// Descriptor i starts at 32 + 32*i. Only its first 18 bytes are read: name (0-10),
				// type (11), width (16) and decimals (17).
				file.Seek((32+32*i),System.IO.SeekOrigin.Begin);//the first 32 is head
				//name 11
				int j;
				for(j=0;j<18;j++)
				{
					tdat[j] = (byte)file.ReadByte();
				}
				dbf[i].name = this.useEncoding.GetString(tdat,0,11).Replace("\0", "");
				//type 1
				dbf[i].type = tdat[11];
				//address 4
				dbf[i].addr = addr;
				//width 1
				dbf[i].width = tdat[16];
				addr += dbf[i].width;
				//deC
				dbf[i].deC = tdat[17];
				k++;
			}
			// field_num counts the descriptors read and bounds every loop over fields.
			dbstr.field_num = k;
			return 0;
		}

		public int opendbf(string path)
		{
			return opendbf(path,false);
		}
    
		/// <summary>
		/// Appends a blank record. It writes lrd spaces after the last record and byte 26 after
		/// them, then puts today's date and the count plus one into the header. Finally it seeks
		/// back and writes the new record's flag byte as a space, leaving the stream at the
		/// record's first field for the field writes that follow.
		/// </summary>
		public void add_first()
		{
			file.Seek(dbstr.ldb+dbstr.lrd*dbstr.reCord,System.IO.SeekOrigin.Begin);
			int i;
			for(i=0;i<dbstr.lrd;i++)
			{
				file.WriteByte(32);
			}
			file.WriteByte(26);
			byte[] temp = new byte[4];
			file.Seek(1,System.IO.SeekOrigin.Begin);
			temp[0] = (byte)(DateTime.Now.Year % 100);
			temp[1] = (byte)DateTime.Now.Month;
			temp[2] = (byte)DateTime.Now.Day;
			for(i=0;i<3;i++)
			{
				file.WriteByte(temp[i]);
			}
			// The three date bytes leave the stream at offset 4, so the count is written straight
			// after them.
			dbstr.reCord++;
			temp[0] = (byte)(dbstr.reCord);
			temp[1] = (byte)(dbstr.reCord>>8);
			temp[2] = (byte)(dbstr.reCord>>16);
			temp[3] = (byte)(dbstr.reCord>>24);
			for(i=0;i<4;i++)
			{
				file.WriteByte(temp[i]);
			}
			// reCord-1 is now the index of the record just added.
			file.Seek(dbstr.ldb+dbstr.lrd*(dbstr.reCord-1),SeekOrigin.Begin);
			file.WriteByte(32);
		}

		/// <summary>
		/// Writes width bytes of dat at the current position and turns zeros into spaces in the
		/// caller's own array. dat needs at least width bytes, and calls must follow field order
		/// after add_first.
		/// </summary>
		public int add_record(int fd_number ,byte[] dat)
		{
			int i;
            for(i=0;i<dbf[fd_number].width;i++)
			{
				if(dat[i]==0)
				{
					dat[i]=32;
				}
				file.WriteByte(dat[i]);
			}
			return 0;
		}
		/// <summary>
		/// Uses the same position rule; the value is cut to width bytes and padded with spaces.
		/// With width 5, "AB" writes A, B and three spaces.
		/// </summary>
		public int add_record(int fd_number ,string strvalue)
		{
			
			byte[] valuebytes = this.useEncoding.GetBytes(strvalue);

			int ti = valuebytes.Length;
			ti = Math.Min(ti,dbf[fd_number].width);

			int i = 0;
			for(i=0;i<ti;i++)
			{
				file.WriteByte(valuebytes[i]);
			}
			for(i=ti;i<dbf[fd_number].width;i++)
			{
				file.WriteByte(32);
			}
			return 0;
		}

		/// <summary>
		/// 增添记录
		/// </summary>
		/// <returns></returns>
		public int add_record()
		{
			// After add_first the stream is at field 0, and fields are contiguous, so writing each
			// field's width in turn fills the record exactly. A null value becomes all spaces.
			add_first();
			int i,j;
			byte[] valuebytes;
			int ti;
			for(i=0;i<dbstr.field_num;i++)
			{
				ti = 0;
				if(dbf[i].value != null)
				{
					valuebytes = this.useEncoding.GetBytes(dbf[i].value);
					ti = valuebytes.Length;
					ti = Math.Min(ti,dbf[i].width);

					for(j=0;j<ti;j++)
					{
						file.WriteByte(valuebytes[j]);
					}
				}
				for(j=ti;j<dbf[i].width;j++)
				{
					file.WriteByte(32);
				}
			}
			return 0;
		}
  
		/// <summary>
		/// 清楚dbf中的值
		/// </summary>
		public void clear_dbfvalues()
		{
			int i;
			for(i=0;i<this.dbstr.field_num;i++)
			{
				// Values become empty, not null, so a later whole-record write pads them with
				// spaces.
				dbf[i].value = string.Empty;
			}
		}

		/**
		 * @description read the name of  columns
		 * @param $column$        
		 * @param $fieldname$      
		 * @return void
		 */
		public void read_fdname(int column,ref string fieldname)
		{
			// An out-of-range column leaves fieldname as it was passed in.
			if(column>(dbstr.field_num-1))
			{
				return;
			}
			fieldname=dbf[column].name;
		}

		/**
		 * @description read the index of  columns
		 * @param $fieldname$      
		 * @return the column index, -1 if not found
		 */
		public int read_fdindex(string fieldname)
		{
			int i;
            for(i=0;i<dbstr.field_num;i++)
			{
				// The match ignores case, and the first field with that name wins.
				if(fieldname.ToLower().Equals(dbf[i].name.ToLower()))
				{
					return i;
				}
			}
			return -1;
		}

		/**
		 * @description read a record into the field values
		 * @param $row$           
		 * @return -1 if the row does not exist, otherwise 0
		 */
		public int read_fields(int row)
		{
			// Values are cleared first, so an out-of-range row returns -1 with every value empty.
			this.clear_dbfvalues();
			if(row>(this.dbstr.reCord-1))
			{
				return -1;
			}

			// The +1 skips the flag byte, so tempdata holds the fields from offset 0. lrd bytes
			// are read, one more than the fields span.
			file.Seek((this.dbstr.ldb+this.dbstr.lrd*row+1),System.IO.SeekOrigin.Begin);
			file.Read(tempdata,0,this.dbstr.lrd);

			int addr = 0;
			int i = 0;
			while(i < this.dbstr.field_num)
			{
				try
				{
					// When a field fails to decode, the error is logged, its value stays empty and
					// addr does not advance, so the next field is read from that same offset.
					dbf[i].value = this.useEncoding.GetString(tempdata,addr,dbf[i].width).Trim();
					addr += dbf[i].width;
				}
				catch
				{
					Boundary.EAI.ClsFormInfo.LogInfo(string.Format("Êý¾Ý:{0:d}³¤¶È:{1:d}¼ÇÂ¼{2:d}-{3:d}",tempdata.Length,dbf[i].width,row,i));
				}
				i++;
			}
			
			return 0;
		}

		/// <summary>
		/// Moves the stream to row's first field for read_current_fields. A row past the end
		/// returns -1 without moving the stream.
		/// </summary>
		public int seek(int row)
		{
			if(row>(this.dbstr.reCord-1))
			{
				return -1;
			}
			file.Seek((this.dbstr.ldb+this.dbstr.lrd*row+1),System.IO.SeekOrigin.Begin);
			return 0;
		}

		public int read_current_fields()
		{
			this.clear_dbfvalues();
			// Reads from wherever the stream is. After seek(row) the read ends at the next
			// record's first field, so repeated calls walk the records in order.
			file.Read(tempdata,0,this.dbstr.lrd);
			int addr = 0;
			int i = 0;
			while(i < this.dbstr.field_num)
			{
				try
				{
					dbf[i].value = this.useEncoding.GetString(tempdata,addr,dbf[i].width).Trim();
					addr += dbf[i].width;
				}
				catch
				{
					Boundary.EAI.ClsFormInfo.LogInfo(string.Format("Êý¾Ý:{0:d}³¤¶È:{1:d}¼ÇÂ¼{2:d}-{3:d}",tempdata.Length,dbf[i].width,-1,i));
				}
				i++;
			}
			
			return 0;
		}

		public int read_current_fields(ref byte[] data)
		{
			// Reads raw record bytes from the current position; data must hold at least lrd bytes.
			file.Read(data,0,this.dbstr.lrd);
			return 0;
		}

		public void read_fields(int row,int column,ref string fieldname,ref byte[] data)
		{
			if(row>(dbstr.reCord-1) || column>(dbstr.field_num-1))
			{
				return;
			}
			fieldname=dbf[column].name;
			// addr already counts the flag byte, so the seek lands on the field: ldb 392, lrd 31,
			// row 2 and addr 11 give 392 + 62 + 11 = 465. data needs width bytes, and out-of-range
			// input leaves the ref arguments unchanged.
			file.Seek((dbstr.ldb+dbstr.lrd*row+dbf[column].addr),System.IO.SeekOrigin.Begin);
			int i;
			for(i=0;i<dbf[column].width;i++)
			{
				data[i] = (byte)file.ReadByte();
			}
		}

		public void read_fields(int row,int column,ref byte[] data)
		{
			if(row>(dbstr.reCord-1) || column>(dbstr.field_num-1))
			{
				return;
			}
			file.Seek((dbstr.ldb+dbstr.lrd*row+dbf[column].addr),System.IO.SeekOrigin.Begin);  
			int i;
			for(i=0;i<dbf[column].width;i++)
			{
				data[i] = (byte)file.ReadByte();
			}
		}

		public void read_fields(int row,int column,ref string fieldname,ref string value)
		{
			if(row>(dbstr.reCord-1) || column>(dbstr.field_num-1))
			{
				return;
			}
			fieldname=dbf[column].name;
			byte[] temp=new byte[dbf[column].width+2];
			file.Seek((dbstr.ldb+dbstr.lrd*row+dbf[column].addr),System.IO.SeekOrigin.Begin);    
			file.Read(temp,0,dbf[column].width);
			// Leading and trailing spaces are trimmed from the decoded text.
			value=this.useEncoding.GetString(temp,0,dbf[column].width).Trim();
		}
		
		public void read_fields(int row,int column,ref string value)
		{
			if(row>(dbstr.reCord-1) || column>(dbstr.field_num-1))
			{
				return;
			}
			byte[] temp=new byte[dbf[column].width+2];
			file.Seek((dbstr.ldb+dbstr.lrd*row+dbf[column].addr),System.IO.SeekOrigin.Begin); 
			file.Read(temp,0,dbf[column].width);
			value=this.useEncoding.GetString(temp,0,dbf[column].width).Trim();
		}
		public int createdbf(string path,string name,int len,ref DBF[] db)
		{
			// path and name are joined with no separator, so path must end in one.
			return this.createdbf(path+name,len,ref db);
		}
		/// <summary>
		/// Writes a new empty table with len fields from db and returns 1. An existing file also
		/// returns 1 at once and is not touched; 0 means an exception was caught.
		/// </summary>
		public int createdbf(string path,int len,ref DBF[] db)
		{
			try
			{
				
				FileInfo fi = new FileInfo(path);
				if(fi.Exists==true)
				{
					return 1;
				}
				FileStream fifo = fi.Create();
				fifo.Seek(0,System.IO.SeekOrigin.Begin);
				fifo.WriteByte(0x30);
				fifo.WriteByte((byte)((DateTime.Now.Year)%100));
				fifo.WriteByte((byte)DateTime.Now.Month);
				fifo.WriteByte((byte)DateTime.Now.Day);
				fifo.WriteByte(0);
				fifo.WriteByte(0);
				fifo.WriteByte(0);
				fifo.WriteByte(0);
				// Header length counts the 32-byte header, 32 bytes per field, the 0x0d byte and
				// the 263 zero bytes written at the end: 3 fields give 32 + 96 + 1 + 263 = 392.
				short temp=(short)(32+32*len+1+263);
				fifo.WriteByte((byte)(temp));
				fifo.WriteByte((byte)(temp>>8));
				temp=0;
				int i;
				for(i=0;i<len;i++)
				{
					temp+=db[i].width;
				}
				// One byte is added for the flag byte, so widths 10 and 20 give 31.
				temp++;
				fifo.WriteByte((byte)(temp));
				fifo.WriteByte((byte)(temp>>8));
				for(i=0;i<20;i++)
				{
					fifo.WriteByte(0);
				}
				
				byte[] buf = new byte[32];
				byte[] buf2;
				int addr = 1;

				for(i=0;i<len; i++)
				{
					Array.Clear(buf, 0, buf.Length);
					buf2 = this.useEncoding.GetBytes(db[i].name);
					Array.Copy(buf2, buf, Math.Min(11, buf2.Length));

					buf[11]=db[i].type;
					// buf is cleared each field, so the running offset is kept in addr: 1 for the
					// first field (after the delete flag), then the widths before it added on.
					if(i == 0)
					{
						buf[12]=0x01;
					}
					else
					{
						addr += db[i-1].width;
						buf[12]=(byte)addr;
						buf[13]=(byte)(addr>>8);
					}

					// Bytes of buf not set here stay zero, including the decimals byte.
					buf[16] = db[i].width;
					for(int j = 0; j < 32; j++)
					{
						fifo.WriteByte(buf[j]);
					}
				}

				fifo.WriteByte(0x0d);
				for(i=0;i<263;i++)
				{
					fifo.WriteByte(0);
				}
				fifo.Flush();
				fifo.Close();
				return 1;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Writes width raw bytes over one field. It returns 0 for an out-of-range row or column
		/// and 1 otherwise.
		/// </summary>
		public int modify_fields(int row,int column,byte[] data)
		{
			if(row>(dbstr.reCord-1) || column>(dbstr.field_num-1))
			{
				return 0;
			}
			file.Seek(dbstr.ldb+dbstr.lrd*row+dbf[column].addr,System.IO.SeekOrigin.Begin);
			int i;
			for(i=0;i<dbf[column].width;i++)
			{
				file.WriteByte(data[i]);
			}
			return 1;
		}
		public int modify_fields(int row,string fieldname,string strvalue)
		{
			if(row>(dbstr.reCord-1))
			{
				return 0;	
			}
			int column=read_fdindex(fieldname);
			// An unknown field name returns 0 without writing.
			if(column<0)return 0;
			byte[] valuebytes = this.useEncoding.GetBytes(strvalue);
			file.Seek((dbstr.ldb+dbstr.lrd*row+dbf[column].addr),SeekOrigin.Begin);
			
			int i = 0;
			int ti = valuebytes.Length;
			ti = Math.Min(ti,dbf[column].width);

			for(i=0;i<ti;i++)
			{
				file.WriteByte(valuebytes[i]);
			}
			for(i=ti;i<dbf[column].width;i++)
			{
				file.WriteByte(32);
			}

			return 1;
		}
		public int modify_fields(int row)
		{
			if(row>(dbstr.reCord-1))
			{
				return 0;	
			}
			// dbf[0].addr is 1, so writing starts after the flag byte and leaves it as it is.
			// Because fields follow each other, the sequential writes land on each field in turn.
			file.Seek(dbstr.ldb+dbstr.lrd*row+dbf[0].addr,System.IO.SeekOrigin.Begin);

			Byte[] valuebytes;
			int ti;
			int i,j;

			for(i=0;i<dbstr.field_num;i++)
			{
				ti = 0;
				if(dbf[i].value != null)
				{
					valuebytes = this.useEncoding.GetBytes(dbf[i].value);
					ti = valuebytes.Length;
					ti = Math.Min(ti,dbf[i].width);

					for(j=0;j<ti;j++)
					{
						file.WriteByte(valuebytes[j]);
					}
				}
				for(j=ti;j<dbf[i].width;j++)
				{
					file.WriteByte(32);
				}
			}
			return 1;
		}
		
		/// <summary>
		/// Removes row by writing a copy of the file without it and copying that copy over path.
		/// The count is lowered before copying so the copy carries it, then restored in the
		/// original: with 5 records and row 2 removed, the copy has 4 records and count 4.
		/// </summary>
		public int del_record(int row,string path)
		{
			if(row>(dbstr.reCord-1))
			{
				return 0;	
			}
			// The kept bytes go to a copy beside the table, which then replaces the table at path.
			string path1=path+".tmp";
			
			byte[] temp = new byte[4];
			file.Seek(1,System.IO.SeekOrigin.Begin);
			temp[0] = (byte)((DateTime.Now.Year)%100);
			temp[1] = (byte)DateTime.Now.Month;
			temp[2] = (byte)DateTime.Now.Day;
			int i;
			for(i=0;i<3;i++)
			{
				file.WriteByte(temp[i]);
			}
			dbstr.reCord--;
			temp[0] = (byte)(dbstr.reCord);
			temp[1] = (byte)(dbstr.reCord>>8);
			temp[2] = (byte)(dbstr.reCord>>16);
			temp[3] = (byte)(dbstr.reCord>>24);
			for(i=0;i<4;i++)
			{
				file.WriteByte(temp[i]);
			}
			
			FileInfo fi1 = new FileInfo(path1);
			if(fi1.Exists)
			{
				fi1.Delete();
			}
			FileStream fifo1 = fi1.Create();
			
			long addr = file.Seek(dbstr.ldb+dbstr.lrd*row,System.IO.SeekOrigin.Begin);
			file.Seek(0,System.IO.SeekOrigin.Begin);
			fifo1.Seek(0,System.IO.SeekOrigin.Begin);
			
			// Copies the header and every record before row.
			while(file.Position<addr)
			{
				
				fifo1.WriteByte((byte)file.ReadByte());
			}
			addr=file.Seek(0,System.IO.SeekOrigin.End);
			// Skips row's lrd bytes and copies the rest, including any bytes after the last
			// record.
			file.Seek(dbstr.ldb+dbstr.lrd*(row+1),System.IO.SeekOrigin.Begin);
			while(file.Position<addr)
			{
				
				fifo1.WriteByte((byte)file.ReadByte());
			}
			dbstr.reCord++;
			temp[0] = (byte)(dbstr.reCord);
			temp[1] = (byte)(dbstr.reCord>>8);
			temp[2] = (byte)(dbstr.reCord>>16);
			temp[3] = (byte)(dbstr.reCord>>24);
			file.Seek(4,System.IO.SeekOrigin.Begin);
			for(i=0;i<4;i++)
			{
				file.WriteByte(temp[i]);
			}
			// The stream is closed here, so the parser must be reopened before further use.
			// dbstr.reCord is back at its value from before the call.
			file.Close();
			fifo1.Close();
			File.Copy(path1,path,true);
			File.Delete(path1);
			return 1;
		}
		public void del_file(string path,string name)
		{
			// path and name are joined with no separator.
			path=path+name;
			FileInfo fi1 = new FileInfo(path);
			fi1.Delete();
		}
		public void del_file(string path)
		{
			FileInfo fi1 = new FileInfo(path);
			fi1.Delete();
		}

		public void close()
		{
			if(this.file!=null)
			{
				this.file.Close();
				// Nulling the stream makes a second close do nothing.
				this.file = null;
			}
		}
	}
}
