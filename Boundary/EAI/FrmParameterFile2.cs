/*
 * Edits the file-format settings for one format type, picked in cmbFormatType, and its per-field
 * layout in dgFields. The item at the same index in cmbFileTypeParams is the key prefix. The
 * reload handler reads the prefix+"IN", prefix+"OUT" and prefix+"DB" values from
 * ClsFileFormatControl into the controls. It also loads the field table into dtData, which the
 * grid is bound to. The form's Load event, the reload button, a change of selection and the
 * default buttons all run that same handler. The save button writes every control value back under
 * the same keys, then sends the changed grid rows to updateFileFormat inside one transaction on
 * ClsGlobal.objTempDataConnect. All of this relies on cmbFormatType and cmbFileTypeParams, and on
 * cmbSeparateChar and the visible separator lists, keeping the same item order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using Control.DORREVIK;
using BRATENO.Properties;
using Control;
using DBAccess.EAI;


namespace Boundary.EAI
{
	/// <summary>
	/// 檔案配置參數檔
	/// </summary>
	public class FrmParameterFile2 : Form
	{
		//檔案配置物件
		private ClsFileFormatControl objFileFormatControl = new ClsFileFormatControl();
		//配置表資料表物件
		private DataTable dtData = null;
		/// <summary>
		/// 初始化
		/// </summary>
		public FrmParameterFile2()
		{
			// Builds every control and wires their handlers, so setType and any other public call
			// must come after the constructor.
			InitializeComponent();
		}
		/// <summary>
		/// Created lazily and shared by getFormProcess and the Load handler; whichever runs first
		/// creates it, passing this form and true.
		/// </summary>
		ClsFormProcess2 pClsFormProcess;
		/// <summary>
		/// 取得表單元件處理物件
		/// </summary>
		/// <returns>表單元件處理物件</returns>
		public ClsFormProcess2 getFormProcess()
		{
            //表單物件
			if (pClsFormProcess == null) pClsFormProcess = new ClsFormProcess2(this, true);
			// After the first call, every call returns the same processor.
			return pClsFormProcess;
		}

		//載入資料檔案配置的檔案類型
		private void FrmParameterFile_Load(object sender, EventArgs e)
		{
			// Load and getFormProcess both create the processor only when it is missing, so either
			// order gives one instance.
			if (pClsFormProcess == null) pClsFormProcess = new ClsFormProcess2(this, true);
			// The first load runs the same path as the reload button.
			button1_Click(null, null);
		}

		// 設定檔案格式類型
		/// <summary>
		/// 設定檔案格式類型 
        /// <para> 檔案格式類型為0:轉入 </para>
        /// <para> 檔案格式類型為1:轉出 </para>
		/// </summary>
		/// <param name="type">檔案格式類型</param>
		public void setType(int type)
		{
			// Setting SelectedIndex raises SelectedIndexChanged, which reloads the settings;
			// choosing the index already selected does not reload.
			setType(type,string.Empty);
            //設定此元件的可視狀態
			pnlTitle.Visible = false;
		}

        // 設定檔案格式類型
        /// <summary>
        /// 設定檔案格式類型 
        /// <para> 檔案格式類型為0:轉入 </para>
        /// <para> 檔案格式類型為1:轉出 </para>
        /// </summary>
        /// <param name="type">檔案格式類型</param>
        /// <param name="systemname">系統名稱</param>
		public void setType(int type, string systemname)
		{
			// The type number maps to a list index rather than equalling it: 0 to 2, 1 to 0, 2 to
			// 1, 3 to 3. Other values leave the selection unchanged.
			switch (type)
			{
				// Type 0 selects index 2. The reload then takes cmbFileTypeParams item 2 as the
				// key prefix and, because index 2 counts as an import format, shows the import
				// group and hides the export group.
				case 0:
					cmbFormatType.SelectedIndex = 2;
					break;
				case 1:
					cmbFormatType.SelectedIndex = 0;
					break;
				case 2:
					cmbFormatType.SelectedIndex = 1;
					break;
				case 3:
					cmbFormatType.SelectedIndex = 3;
					break;
			}

            //若為藥品系統
			if (systemname.Equals("DRUG"))
			{
				// Only the first seven format types are kept. Indices stay aligned with
				// cmbFileTypeParams, because only the tail is removed.
				for (int i = cmbFormatType.Items.Count - 1; i > 6; i--)
				{
					// The designer adds eleven format types, so this loop removes indices 10, 9, 8
					// and 7, four items in all, and leaves indices 0 to 6. The selection made just
					// above is at index 3 or lower, so it survives the removal.
					cmbFormatType.Items.RemoveAt(i);
				}
			}
		}

		//匯款檔用
		public void setTypeBin(int type)
		{
            //0:檔案配置參數檔-轉入樣式檔名設定
            //1:檔案配置參數檔-轉出樣式檔名設定
            //2:檔案配置參數檔-交易明細
            //3:檔案配置參數檔-開戶資料明細
			setType(type);
			// The format type cannot be changed afterwards, so the dialog stays on the type that
			// was passed in.
			cmbFormatType.Enabled = false;
		}
		//修改
		private void button4_Click(object sender, EventArgs e)
		{
			// With nothing selected there is no key prefix, so nothing is written and no message
			// appears.
			if (cmbFormatType.SelectedIndex < 0) return;
			// cmbFileTypeParams is matched to cmbFormatType by index, and its item is the key
			// prefix; the keys become prefix+"IN", prefix+"OUT" and prefix+"DB", so both lists
			// must keep the same order.
			string fileSetType=cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
			string fileSetTypeIN = fileSetType + "IN";			
			string fileSetTypeOUT = fileSetType + "OUT";		
			string strVal = cmbFileTypeFrom.Text;
			// cmbFileTypeFrom is a DropDownList, so its Text is one of its items, or empty when
			// the reload found no match.
			objFileFormatControl.updateFileFormatValue(fileSetTypeIN, ClsFileFormatControl.FILETYPE, strVal);
			// The stored separator is the cmbSeparateChar item at the same index as the visible
			// choice, not the visible text, so the item order of cmbSeparateChar and
			// cmbSeparateCharFrom, cmbSeparateCharto and cmbSeparateFixed must stay aligned; typed
			// free text is stored as is.
			if (cmbSeparateCharFrom.SelectedIndex >= 0) strVal = cmbSeparateChar.Items[cmbSeparateCharFrom.SelectedIndex].ToString();
			else strVal = cmbSeparateCharFrom.Text;
			objFileFormatControl.updateFileFormatValue(fileSetTypeIN, ClsFileFormatControl.SEPARATER, strVal);
			// Flags are written as "Y" or "N", the only form the reload reads back as checked or
			// unchecked.
			strVal = ckbhasTitleFrom.Checked ? "Y" : "N";
			objFileFormatControl.updateFileFormatValue(fileSetTypeIN, ClsFileFormatControl.HASTITLE, strVal);
			// The output settings go under the OUT key and are written whichever group is on
			// screen.
			strVal = cmbFileFormatto.Text;
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.FILETYPE, strVal);
			if (cmbSeparateCharto.SelectedIndex >= 0) strVal = cmbSeparateChar.Items[cmbSeparateCharto.SelectedIndex].ToString();
			else strVal = cmbSeparateCharto.Text;
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.SEPARATER, strVal);
			strVal = ckbhasTitleto.Checked ? "Y" : "N";
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.HASTITLE, strVal);
			// The quote text is stored exactly as typed, and may be empty.
			strVal = txtbQuote.Text;
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.QUOTE, strVal);
			strVal = ckbNumberExcept.Checked ? "Y" : "N";
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.NUMBEREXCEPT, strVal);
			strVal = ckbAllowEmpty.Checked ? "Y" : "N";
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.ALLOWNULL, strVal);
			// cmbSeparateFixed has three items, so its indices 0 to 2 store the first three
			// cmbSeparateChar items.
			if (cmbSeparateFixed.SelectedIndex >= 0) strVal = cmbSeparateChar.Items[cmbSeparateFixed.SelectedIndex].ToString();
			else strVal = cmbSeparateFixed.Text;
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.FIXEDSEPARATER, strVal);
			// cmbNumberDigit is a DropDownList; with no selection its empty Text is stored.
			strVal = cmbNumberDigit.Text;
			objFileFormatControl.updateFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.NUMBERDIGIT, strVal);
			// The table name and condition are saved under the DB key even while the condition box
			// is hidden.
			string formatDB = fileSetType + "DB";
			strVal = txtbTABLENAME.Text;
			objFileFormatControl.updateFileFormatValue(formatDB, ClsFileFormatControl.TABLENAME, strVal);
			strVal = txtbCONDITION.Text;
			objFileFormatControl.updateFileFormatValue(formatDB, ClsFileFormatControl.CONDITION, strVal);
			//儲存欄位配置的異動
			if (dtData == null) return;
			// GetChanges returns only added, changed or deleted rows, and null when there are
			// none.
			DataTable datachange = dtData.GetChanges();
			// A null result means no grid edits, so no transaction is opened, but the success
			// message still appears.
			if (datachange != null)
			{
				// Opening the transaction first lets every changed row commit together or roll
				// back together.
				ClsGlobal.objTempDataConnect.BeginTrans();
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					// Each row of the change copy goes to updateFileFormat, which decides from the
					// row how to store it.
					foreach (DataRow dr in datachange.Rows)
					{
                        //更新檔案格式
						objFileFormatControl.updateFileFormat(dr);
					}
					// dtData is not marked accepted here, so its rows keep their changed state
					// until the next reload replaces the table.
					ClsGlobal.objTempDataConnect.CommitTrans();
				}
				catch (Exception ex)
				{
					// The rollback runs before the failure message, so the stored rows are back in
					// their earlier state while the message shows.
					ClsGlobal.objTempDataConnect.RollBackTrans();
					ClsFormInfo.ShowSaveFail(this, ex);
					// Returning here keeps the success message from showing after a rollback.
					return;
				}
				finally
				{
					// Runs on both the success path and the failure path, so the wait cursor never
					// stays on.
					Cursor.Current = Cursors.Default;
				}
			}
			// This message is also shown when no grid rows changed.
			ClsFormInfo.ShowEditSuccess(this);
		}

		//結束
		private void button3_Click(object sender, EventArgs e)
		{
			// button3 also has DialogResult Cancel, so when the form is shown modally closing it
			// reports Cancel.
			Close();
		}

		//重新載入
		private void button1_Click(object sender, EventArgs e)
		{
			// Passing null arguments is fine because the handler never reads them. The reload
			// replaces dtData and every control value with what is stored, so unsaved edits are
			// lost.
			cmbFileType_SelectedIndexChanged(null, null);
		}

		private void rdbText_CheckedChanged(object sender, EventArgs e)
		{

		}

		private void ckbisDeleteExport_CheckedChanged(object sender, EventArgs e)
		{
			// The confirm option follows the delete option and can only be changed while deletion
			// is on.
			ckbisConfirminDelete.Checked = ckbisDeleteExport.Checked;
			// Turning deletion off also unchecks the confirm option before disabling it.
			ckbisConfirminDelete.Enabled = ckbisDeleteExport.Checked;
		}

		//改變選擇的檔案類型
		private void cmbFileType_SelectedIndexChanged(object sender, EventArgs e)
		{            
			// Without a selection the grid stays as it was and no settings are read.
			if (cmbFormatType.SelectedIndex < 0) return;
			string fileSetType = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
            //讀取檔案格式參數檔
			dtData = objFileFormatControl.getFileFormat(fileSetType);
			// Only the designer columns are shown, each bound through its DataPropertyName; other
			// table columns stay hidden.
			dgFields.AutoGenerateColumns = false;
			// Binding to the new table's DefaultView leaves earlier edits behind in the old table.
			dgFields.DataSource = dtData.DefaultView;
			string fileSetTypeIN = fileSetType + "IN";
			string fileSetTypeOUT = fileSetType + "OUT";
            //經由檔名取得檔案格式類型
			string strVal = objFileFormatControl.getFileFormatValue(fileSetTypeIN, ClsFileFormatControl.FILETYPE);
			// IndexOf returns -1 for a value not in the list, which clears the selection.
			cmbFileTypeFrom.SelectedIndex = cmbFileTypeFrom.Items.IndexOf(strVal);
            //經由檔名取得區隔字元
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeIN, ClsFileFormatControl.SEPARATER);
			// The stored separator is looked up in cmbSeparateChar, and the index found is applied
			// to the visible list; a value not in that list gives -1 and is shown as typed text
			// instead.
			cmbSeparateChar.SelectedIndex = cmbSeparateChar.Items.IndexOf(strVal);
			// cmbSeparateChar serves only as a lookup here. It is reselected three times in this
			// method, and after the method its selection matches the fixed-separator value.
			if (cmbSeparateChar.SelectedIndex < 0) cmbSeparateCharFrom.Text = strVal;
			else cmbSeparateCharFrom.SelectedIndex = cmbSeparateChar.SelectedIndex;
            //檔案是否有內含標題
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeIN, ClsFileFormatControl.HASTITLE);
			// Flags are stored as "Y" or "N"; any other text reads as unchecked.
			ckbhasTitleFrom.Checked = strVal.Equals("Y");
			// The output settings are restored in the same way as the input settings, under the
			// OUT key.
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.FILETYPE);
            //設定檔案格式
            cmbFileFormatto.SelectedIndex = cmbFileFormatto.Items.IndexOf(strVal);
			// The output separator goes through the same lookup and index transfer as the input
			// separator.
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.SEPARATER);
			cmbSeparateChar.SelectedIndex = cmbSeparateChar.Items.IndexOf(strVal);
			if (cmbSeparateChar.SelectedIndex < 0) cmbSeparateCharto.Text = strVal;
			else cmbSeparateCharto.SelectedIndex = cmbSeparateChar.SelectedIndex;
			// Any stored value other than "Y", including an empty one, leaves the box unchecked.
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.HASTITLE);
			ckbhasTitleto.Checked = strVal.Equals("Y");
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.QUOTE);
			// The quote text is shown as stored, with no lookup.
			txtbQuote.Text = strVal;
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.NUMBEREXCEPT);
			ckbNumberExcept.Checked = strVal.Equals("Y");
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.ALLOWNULL);
			ckbAllowEmpty.Checked = strVal.Equals("Y");
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.FIXEDSEPARATER);
			// The fixed separator reuses the lookup, so a match at index 1 selects
			// cmbSeparateFixed item 1.
			cmbSeparateChar.SelectedIndex = cmbSeparateChar.Items.IndexOf(strVal);
			if (cmbSeparateChar.SelectedIndex < 0) cmbSeparateFixed.Text = strVal;
			else cmbSeparateFixed.SelectedIndex = cmbSeparateChar.SelectedIndex;
			strVal = objFileFormatControl.getFileFormatValue(fileSetTypeOUT, ClsFileFormatControl.NUMBERDIGIT);
			// A stored digit count that is not in the list clears the selection.
			cmbNumberDigit.SelectedIndex = cmbNumberDigit.Items.IndexOf(strVal);
			string formatDB = fileSetType + "DB";
			strVal = objFileFormatControl.getFileFormatValue(formatDB, ClsFileFormatControl.TABLENAME);
			txtbTABLENAME.Text = strVal;
			strVal = objFileFormatControl.getFileFormatValue(formatDB, ClsFileFormatControl.CONDITION);
			txtbCONDITION.Text = strVal;
            //是否為轉入格式
            bool isSQLFormat = cmbFormatType.SelectedIndex == 2 || cmbFormatType.SelectedIndex > 3;
			// Worked example: indices 0, 1 and 3 give false, the export layout, while 2, 4 and
			// above give true, the import layout. Index 5 gives true.
			lblCONDITION.Visible = isSQLFormat;
			txtbCONDITION.Visible = isSQLFormat;
			// The generated statement is cleared so it can't be mistaken for one built for the
			// type now selected.
			txtbSQL.Text = "";
            //轉入設定可視狀態
			groupBox4.Visible = isSQLFormat;
            //轉出設定可視狀態
            groupBox5.Visible = !isSQLFormat;
			//dataGridView
			dgFields.Columns["bimportFlag"].Visible = isSQLFormat;
			// Columns are looked up by the Name set in the designer; renaming a column there
			// breaks these lookups.
			dgFields.Columns["nimportIndex"].Visible = isSQLFormat;
			// The import length column shows only when the fourth input separator choice is
			// selected.
			dgFields.Columns["nimportLen"].Visible = isSQLFormat && cmbSeparateCharFrom.SelectedIndex == 3;
			// The export columns show only in the export layout, the opposite of the import
			// columns above.
			dgFields.Columns["bexportFlag"].Visible = !isSQLFormat;
			dgFields.Columns["nexportIndex"].Visible = !isSQLFormat;
			// The export length column shows only for the fourth output separator choice or output
			// format index 8.
			dgFields.Columns["nexportLen"].Visible = !isSQLFormat && (cmbSeparateCharto.SelectedIndex == 3 || cmbFileFormatto.SelectedIndex == 8);
			// The format-string column belongs to the export layout.
			dgFields.Columns["cFormatStr"].Visible = !isSQLFormat;
			// groupBox1 is always hidden here, so cCustField, btnEgSet and btnClearSet are hidden
			// too, whatever defaultShowDBSetting holds.
			groupBox1.Visible = false;
			// Because groupBox1 was just hidden, this always hides the custom-field column.
			dgFields.Columns["cCustField"].Visible = groupBox1.Visible;
			btnEgSet.Visible = groupBox1.Visible && ClsGlobal.defaultShowDBSetting;
			btnClearSet.Visible = groupBox1.Visible && ClsGlobal.defaultShowDBSetting;
		}

		private void dgFields_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.ColumnIndex == 7 || e.ColumnIndex == 10)
			{
			}
		}

		private void dgFields_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
		{
			// Only cells whose bound type is int are rewritten; text cells pass through unchanged.
			if (e.DesiredType == typeof(int))
			{
				int parsed = 0;
				try
				{
					// The value is parsed as a double and then rounded to even: "3.7" gives 4 and
					// "2.5" gives 2. Empty or non-numeric text gives 0.
					parsed = Convert.ToInt32(double.Parse(e.Value.ToString()));
				}
				catch
				{
					// The catch also covers a null cell value and numbers too large for an int;
					// for example "1e12" overflows Convert.ToInt32 and becomes 0.
					parsed = 0;
				}
				// Setting ParsingApplied makes the grid take this value as the parsed result
				// instead of running its own parse.
				e.Value = parsed.ToString();
				e.ParsingApplied = true;
			}
		}

		private void button2_Click(object sender, EventArgs e)
		{
			// Without a selection no statement is built and txtbSQL keeps its text.
			if (cmbFormatType.SelectedIndex < 0) return;
			// Indices 2 and above build a statement for the selected key; 0 and 1 build an INSERT
			// statement with a null argument.
			if (cmbFormatType.SelectedIndex >= 2) txtbSQL.Text = objFileFormatControl.getSQLCommand(cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString(), false);
			else txtbSQL.Text = objFileFormatControl.getINSERTSQLCommand(null);
		}

		private void cmbSeparateCharto_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Here every index from 2 up counts as import when the export length column is
			// recomputed.
			bool isSQLFormat = cmbFormatType.SelectedIndex >= 2;
			// Output format index 8 is checked here as well, with the same rule the reload uses.
			dgFields.Columns["nexportLen"].Visible = !isSQLFormat && (cmbSeparateCharto.SelectedIndex == 3 || cmbFileFormatto.SelectedIndex == 8);

		}

		private void cmbSeparateCharFrom_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool isSQLFormat = cmbFormatType.SelectedIndex >= 2;
			// The import length column shows only when the format index is 2 or more and the
			// fourth input separator is chosen.
			dgFields.Columns["nimportLen"].Visible = isSQLFormat && cmbSeparateCharFrom.SelectedIndex == 3;

		}

		private void dgFields_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.ColumnIndex == 3 || e.ColumnIndex == 6)
			{
				string columnName = string.Empty;
				if (e.ColumnIndex == 3) columnName = "bimportFlag"; else columnName = "bexportFlag";
				// Grid row i is read as dtData.Rows[i], which holds only while DefaultView stays
				// unsorted and unfiltered.
				string value = dtData.Rows[e.RowIndex][columnName].ToString();
				// The cell value flips between "Y" and "N"; any other value becomes "Y".
				if (value.Equals("Y")) value = "N";
				else value = "Y";
				dtData.Rows[e.RowIndex][columnName] = value;
				dgFields.DataSource = dtData.DefaultView;
			}
		}

		private void btnEgSet_Click(object sender, EventArgs e)
		{
			// The user confirms before the selection is checked, so confirming with no type
			// selected does nothing.
			DialogResult dr=ClsFormInfo.ShowConfirm(this, CommResource.rsSetDBDefault);
			if (dr != DialogResult.OK) return;
			if (cmbFormatType.SelectedIndex < 0) return;
			string fileSetType = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
			// After the call, the reload shows whatever is now stored for this prefix, and unsaved
			// edits on the form are dropped.
			objFileFormatControl.useFileFormatDefaultSetting(fileSetType);
			cmbFileType_SelectedIndexChanged(null, null);
		}

		private void btnClearSet_Click(object sender, EventArgs e)
		{
			DialogResult dr = ClsFormInfo.ShowConfirm(this, CommResource.rsClearDBDefault);
			if (dr != DialogResult.OK) return;
			if (cmbFormatType.SelectedIndex < 0) return;
			string fileSetType = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
			// This mirrors the default-setting button: it confirms, calls
			// clearFileFormatDefaultSetting for the prefix, then reloads.
			objFileFormatControl.clearFileFormatDefaultSetting(fileSetType);
			cmbFileType_SelectedIndexChanged(null, null);
		}

		private void btnCopy_Click(object sender, EventArgs e)
		{
			// Copies the generated statement as plain text.
			Clipboard.SetText(txtbSQL.Text, TextDataFormat.Text);
		}

		private void btnTestDB_Click(object sender, EventArgs e)
		{
			// Nothing is tested while no statement has been generated.
			if (txtbSQL.Text.Length == 0) return;
			// The test runs on ClsGlobal.objDataConnect, not on the temporary connection that the
			// save uses.
			ClsGlobal.objDataConnect.OpenConnection();
			// The statement is run exactly as generated, with no edits, because txtbSQL is
			// read-only.
			DataSet ds = ClsGlobal.objDataConnect.DataQuery(txtbSQL.Text);
			// A null DataSet is taken as a failed query.
			if (ds == null)
			{
				ClsFormInfo.ShowError(this, Resources.rsTestSQLFailed);
				return;
			}
			ClsFormInfo.ShowInformation(this, Resources.rsTestSQLSuccess);
		}

		private void cmbSeparateChar_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		private void cmbFileFormatto_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Changing the output format can change whether the export length column shows, so the
			// separator handler is rerun.
			cmbSeparateCharto_SelectedIndexChanged(null, null);
		}

        private void dgFields_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// The designer wires this method to both CellClick and CellDoubleClick, so each of those
        /// events flips the flag once.
        /// </summary>
        private void dgFields_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A header click gives RowIndex -1, which would index outside dtData.Rows.
            if (e.RowIndex < 0) return;
            // Columns 3 and 6 are the two Y/N combo box columns; their indices come from the
            // designer's AddRange order.
            if (e.ColumnIndex == 3 || e.ColumnIndex == 6)
            {
                string columnName = string.Empty;
                if (e.ColumnIndex == 3) columnName = "bimportFlag"; else columnName = "bexportFlag";
                // Any value other than "Y", including empty, becomes "Y"; column 3 is bimportFlag
                // and column 6 is bexportFlag in the designer column order.
                string value = dtData.Rows[e.RowIndex][columnName].ToString();
                if (value.Equals("Y")) value = "N";
                else value = "Y";
                dtData.Rows[e.RowIndex][columnName] = value;
                // Rebinding the view makes the grid show the value just written.
                dgFields.DataSource = dtData.DefaultView;
            }
        }

		/// <summary>
		/// 設計工具所需的變數。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// 清除任何使用中的資源。
		/// </summary>
		/// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
		protected override void Dispose(bool disposing)
		{
			// Only the container that owns imageList1 is disposed here; the base class disposes
			// the child controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form 設計工具產生的程式碼

		/// <summary>
		/// Item text comes from the resource file, key by key. The item counts set here define the
		/// index alignment the code relies on: eleven in cmbFormatType and in cmbFileTypeParams,
		/// five in cmbSeparateChar and in cmbSeparateCharto, four in cmbSeparateCharFrom and three
		/// in cmbSeparateFixed.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmParameterFile2));
			this.panel1 = new System.Windows.Forms.Panel();
			this.button1 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.button3 = new System.Windows.Forms.Button();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.pnlTitle = new System.Windows.Forms.Panel();
			this.cmbSeparateChar = new System.Windows.Forms.ComboBox();
			this.cmbFileTypeParams = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.cmbFormatType = new System.Windows.Forms.ComboBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.cmbSeparateFixed = new System.Windows.Forms.ComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.cmbNumberDigit = new System.Windows.Forms.ComboBox();
			this.txtbFixedSEPARATER = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.txtbQuote = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.ckbNumberExcept = new System.Windows.Forms.CheckBox();
			this.ckbhasTitleto = new System.Windows.Forms.CheckBox();
			this.ckbisConfirminDelete = new System.Windows.Forms.CheckBox();
			this.cmbSeparateCharto = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ckbAllowEmpty = new System.Windows.Forms.CheckBox();
			this.gpbExportType = new System.Windows.Forms.GroupBox();
			this.rdnCount = new System.Windows.Forms.RadioButton();
			this.rdnAll = new System.Windows.Forms.RadioButton();
			this.ckbisDeleteExport = new System.Windows.Forms.CheckBox();
			this.cmbFileFormatto = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.ckbhasTitleFrom = new System.Windows.Forms.CheckBox();
			this.cmbFileTypeFrom = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.cmbSeparateCharFrom = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnTestDB = new System.Windows.Forms.Button();
			this.btnCopy = new System.Windows.Forms.Button();
			this.btnClearSet = new System.Windows.Forms.Button();
			this.btnEgSet = new System.Windows.Forms.Button();
			this.txtbSQL = new System.Windows.Forms.TextBox();
			this.button2 = new System.Windows.Forms.Button();
			this.txtbCONDITION = new System.Windows.Forms.TextBox();
			this.lblCONDITION = new System.Windows.Forms.Label();
			this.txtbTABLENAME = new System.Windows.Forms.TextBox();
			this.label10 = new System.Windows.Forms.Label();
			this.dgFields = new System.Windows.Forms.DataGridView();
			this.cfieldName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cdisplayName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ctitle = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.bimportFlag = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.nimportIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nimportLen = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.bexportFlag = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.nexportIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nexportLen = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cFormatStr = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cCustField = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.nseqno = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ctype = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.bdisplayFlag = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.bDataFlag = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.bisNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.panel1.SuspendLayout();
			this.pnlTitle.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.gpbExportType.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgFields)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.button1);
			this.panel1.Controls.Add(this.button4);
			this.panel1.Controls.Add(this.button3);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// button1
			// 
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button4
			// 
			resources.ApplyResources(this.button4, "button4");
			this.button4.Name = "button4";
			this.button4.UseVisualStyleBackColor = true;
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button3
			// 
			this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.button3, "button3");
			this.button3.Name = "button3";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "eeeeee3.bmp");
			this.imageList1.Images.SetKeyName(1, "eeeeee6.bmp");
			this.imageList1.Images.SetKeyName(2, "eeeeee5.bmp");
			this.imageList1.Images.SetKeyName(3, "eeeeee.bmp");
			this.imageList1.Images.SetKeyName(4, "eeeeee4.bmp");
			// 
			// pnlTitle
			// 
			this.pnlTitle.Controls.Add(this.cmbSeparateChar);
			this.pnlTitle.Controls.Add(this.cmbFileTypeParams);
			this.pnlTitle.Controls.Add(this.label2);
			this.pnlTitle.Controls.Add(this.cmbFormatType);
			resources.ApplyResources(this.pnlTitle, "pnlTitle");
			this.pnlTitle.Name = "pnlTitle";
			// 
			// cmbSeparateChar
			// 
			this.cmbSeparateChar.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.cmbSeparateChar.FormattingEnabled = true;
			this.cmbSeparateChar.Items.AddRange(new object[] {
            resources.GetString("cmbSeparateChar.Items"),
            resources.GetString("cmbSeparateChar.Items1"),
            resources.GetString("cmbSeparateChar.Items2"),
            resources.GetString("cmbSeparateChar.Items3"),
            resources.GetString("cmbSeparateChar.Items4")});
			resources.ApplyResources(this.cmbSeparateChar, "cmbSeparateChar");
			this.cmbSeparateChar.Name = "cmbSeparateChar";
			// 
			// cmbFileTypeParams
			// 
			this.cmbFileTypeParams.AutoCompleteCustomSource.AddRange(new string[] {
            resources.GetString("cmbFileTypeParams.AutoCompleteCustomSource"),
            resources.GetString("cmbFileTypeParams.AutoCompleteCustomSource1")});
			this.cmbFileTypeParams.FormattingEnabled = true;
			this.cmbFileTypeParams.Items.AddRange(new object[] {
            resources.GetString("cmbFileTypeParams.Items"),
            resources.GetString("cmbFileTypeParams.Items1"),
            resources.GetString("cmbFileTypeParams.Items2"),
            resources.GetString("cmbFileTypeParams.Items3"),
            resources.GetString("cmbFileTypeParams.Items4"),
            resources.GetString("cmbFileTypeParams.Items5"),
            resources.GetString("cmbFileTypeParams.Items6"),
            resources.GetString("cmbFileTypeParams.Items7"),
            resources.GetString("cmbFileTypeParams.Items8"),
            resources.GetString("cmbFileTypeParams.Items9"),
            resources.GetString("cmbFileTypeParams.Items10")});
			resources.ApplyResources(this.cmbFileTypeParams, "cmbFileTypeParams");
			this.cmbFileTypeParams.Name = "cmbFileTypeParams";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// cmbFormatType
			// 
			this.cmbFormatType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cmbFormatType, "cmbFormatType");
			this.cmbFormatType.FormattingEnabled = true;
			this.cmbFormatType.Items.AddRange(new object[] {
            resources.GetString("cmbFormatType.Items"),
            resources.GetString("cmbFormatType.Items1"),
            resources.GetString("cmbFormatType.Items2"),
            resources.GetString("cmbFormatType.Items3"),
            resources.GetString("cmbFormatType.Items4"),
            resources.GetString("cmbFormatType.Items5"),
            resources.GetString("cmbFormatType.Items6"),
            resources.GetString("cmbFormatType.Items7"),
            resources.GetString("cmbFormatType.Items8"),
            resources.GetString("cmbFormatType.Items9"),
            resources.GetString("cmbFormatType.Items10")});
			this.cmbFormatType.Name = "cmbFormatType";
			this.cmbFormatType.SelectedIndexChanged += new System.EventHandler(this.cmbFileType_SelectedIndexChanged);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.groupBox5);
			this.groupBox2.Controls.Add(this.groupBox4);
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.cmbSeparateFixed);
			this.groupBox5.Controls.Add(this.label11);
			this.groupBox5.Controls.Add(this.cmbNumberDigit);
			this.groupBox5.Controls.Add(this.txtbFixedSEPARATER);
			this.groupBox5.Controls.Add(this.label9);
			this.groupBox5.Controls.Add(this.txtbQuote);
			this.groupBox5.Controls.Add(this.label4);
			this.groupBox5.Controls.Add(this.ckbNumberExcept);
			this.groupBox5.Controls.Add(this.ckbhasTitleto);
			this.groupBox5.Controls.Add(this.ckbisConfirminDelete);
			this.groupBox5.Controls.Add(this.cmbSeparateCharto);
			this.groupBox5.Controls.Add(this.label1);
			this.groupBox5.Controls.Add(this.ckbAllowEmpty);
			this.groupBox5.Controls.Add(this.gpbExportType);
			this.groupBox5.Controls.Add(this.ckbisDeleteExport);
			this.groupBox5.Controls.Add(this.cmbFileFormatto);
			this.groupBox5.Controls.Add(this.label6);
			resources.ApplyResources(this.groupBox5, "groupBox5");
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.TabStop = false;
			// 
			// cmbSeparateFixed
			// 
			this.cmbSeparateFixed.FormattingEnabled = true;
			this.cmbSeparateFixed.Items.AddRange(new object[] {
            resources.GetString("cmbSeparateFixed.Items"),
            resources.GetString("cmbSeparateFixed.Items1"),
            resources.GetString("cmbSeparateFixed.Items2")});
			resources.ApplyResources(this.cmbSeparateFixed, "cmbSeparateFixed");
			this.cmbSeparateFixed.Name = "cmbSeparateFixed";
			// 
			// label11
			// 
			resources.ApplyResources(this.label11, "label11");
			this.label11.Name = "label11";
			// 
			// cmbNumberDigit
			// 
			this.cmbNumberDigit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cmbNumberDigit, "cmbNumberDigit");
			this.cmbNumberDigit.Items.AddRange(new object[] {
            resources.GetString("cmbNumberDigit.Items"),
            resources.GetString("cmbNumberDigit.Items1"),
            resources.GetString("cmbNumberDigit.Items2"),
            resources.GetString("cmbNumberDigit.Items3"),
            resources.GetString("cmbNumberDigit.Items4"),
            resources.GetString("cmbNumberDigit.Items5")});
			this.cmbNumberDigit.Name = "cmbNumberDigit";
			// 
			// txtbFixedSEPARATER
			// 
			resources.ApplyResources(this.txtbFixedSEPARATER, "txtbFixedSEPARATER");
			this.txtbFixedSEPARATER.Name = "txtbFixedSEPARATER";
			// 
			// label9
			// 
			resources.ApplyResources(this.label9, "label9");
			this.label9.Name = "label9";
			// 
			// txtbQuote
			// 
			resources.ApplyResources(this.txtbQuote, "txtbQuote");
			this.txtbQuote.Name = "txtbQuote";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// ckbNumberExcept
			// 
			resources.ApplyResources(this.ckbNumberExcept, "ckbNumberExcept");
			this.ckbNumberExcept.Name = "ckbNumberExcept";
			this.ckbNumberExcept.UseVisualStyleBackColor = true;
			// 
			// ckbhasTitleto
			// 
			resources.ApplyResources(this.ckbhasTitleto, "ckbhasTitleto");
			this.ckbhasTitleto.Name = "ckbhasTitleto";
			this.ckbhasTitleto.UseVisualStyleBackColor = true;
			// 
			// ckbisConfirminDelete
			// 
			resources.ApplyResources(this.ckbisConfirminDelete, "ckbisConfirminDelete");
			this.ckbisConfirminDelete.Name = "ckbisConfirminDelete";
			this.ckbisConfirminDelete.TabStop = false;
			this.ckbisConfirminDelete.UseVisualStyleBackColor = true;
			// 
			// cmbSeparateCharto
			// 
			this.cmbSeparateCharto.FormattingEnabled = true;
			this.cmbSeparateCharto.Items.AddRange(new object[] {
            resources.GetString("cmbSeparateCharto.Items"),
            resources.GetString("cmbSeparateCharto.Items1"),
            resources.GetString("cmbSeparateCharto.Items2"),
            resources.GetString("cmbSeparateCharto.Items3"),
            resources.GetString("cmbSeparateCharto.Items4")});
			resources.ApplyResources(this.cmbSeparateCharto, "cmbSeparateCharto");
			this.cmbSeparateCharto.Name = "cmbSeparateCharto";
			this.cmbSeparateCharto.SelectedIndexChanged += new System.EventHandler(this.cmbSeparateCharto_SelectedIndexChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// ckbAllowEmpty
			// 
			resources.ApplyResources(this.ckbAllowEmpty, "ckbAllowEmpty");
			this.ckbAllowEmpty.Name = "ckbAllowEmpty";
			this.ckbAllowEmpty.UseVisualStyleBackColor = true;
			// 
			// gpbExportType
			// 
			this.gpbExportType.Controls.Add(this.rdnCount);
			this.gpbExportType.Controls.Add(this.rdnAll);
			resources.ApplyResources(this.gpbExportType, "gpbExportType");
			this.gpbExportType.Name = "gpbExportType";
			this.gpbExportType.TabStop = false;
			// 
			// rdnCount
			// 
			resources.ApplyResources(this.rdnCount, "rdnCount");
			this.rdnCount.Name = "rdnCount";
			this.rdnCount.UseVisualStyleBackColor = true;
			// 
			// rdnAll
			// 
			resources.ApplyResources(this.rdnAll, "rdnAll");
			this.rdnAll.Checked = true;
			this.rdnAll.Name = "rdnAll";
			this.rdnAll.TabStop = true;
			this.rdnAll.UseVisualStyleBackColor = true;
			// 
			// ckbisDeleteExport
			// 
			resources.ApplyResources(this.ckbisDeleteExport, "ckbisDeleteExport");
			this.ckbisDeleteExport.Name = "ckbisDeleteExport";
			this.ckbisDeleteExport.TabStop = false;
			this.ckbisDeleteExport.UseVisualStyleBackColor = true;
			// 
			// cmbFileFormatto
			// 
			this.cmbFileFormatto.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFileFormatto.FormattingEnabled = true;
			this.cmbFileFormatto.Items.AddRange(new object[] {
            resources.GetString("cmbFileFormatto.Items"),
            resources.GetString("cmbFileFormatto.Items1"),
            resources.GetString("cmbFileFormatto.Items2"),
            resources.GetString("cmbFileFormatto.Items3"),
            resources.GetString("cmbFileFormatto.Items4"),
            resources.GetString("cmbFileFormatto.Items5"),
            resources.GetString("cmbFileFormatto.Items6")});
			resources.ApplyResources(this.cmbFileFormatto, "cmbFileFormatto");
			this.cmbFileFormatto.Name = "cmbFileFormatto";
			this.cmbFileFormatto.SelectedIndexChanged += new System.EventHandler(this.cmbFileFormatto_SelectedIndexChanged);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.ckbhasTitleFrom);
			this.groupBox4.Controls.Add(this.cmbFileTypeFrom);
			this.groupBox4.Controls.Add(this.label5);
			this.groupBox4.Controls.Add(this.cmbSeparateCharFrom);
			this.groupBox4.Controls.Add(this.label3);
			resources.ApplyResources(this.groupBox4, "groupBox4");
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.TabStop = false;
			// 
			// ckbhasTitleFrom
			// 
			resources.ApplyResources(this.ckbhasTitleFrom, "ckbhasTitleFrom");
			this.ckbhasTitleFrom.Name = "ckbhasTitleFrom";
			this.ckbhasTitleFrom.UseVisualStyleBackColor = true;
			// 
			// cmbFileTypeFrom
			// 
			this.cmbFileTypeFrom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbFileTypeFrom.FormattingEnabled = true;
			this.cmbFileTypeFrom.Items.AddRange(new object[] {
            resources.GetString("cmbFileTypeFrom.Items"),
            resources.GetString("cmbFileTypeFrom.Items1"),
            resources.GetString("cmbFileTypeFrom.Items2"),
            resources.GetString("cmbFileTypeFrom.Items3")});
			resources.ApplyResources(this.cmbFileTypeFrom, "cmbFileTypeFrom");
			this.cmbFileTypeFrom.Name = "cmbFileTypeFrom";
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// cmbSeparateCharFrom
			// 
			this.cmbSeparateCharFrom.FormattingEnabled = true;
			this.cmbSeparateCharFrom.Items.AddRange(new object[] {
            resources.GetString("cmbSeparateCharFrom.Items"),
            resources.GetString("cmbSeparateCharFrom.Items1"),
            resources.GetString("cmbSeparateCharFrom.Items2"),
            resources.GetString("cmbSeparateCharFrom.Items3")});
			resources.ApplyResources(this.cmbSeparateCharFrom, "cmbSeparateCharFrom");
			this.cmbSeparateCharFrom.Name = "cmbSeparateCharFrom";
			this.cmbSeparateCharFrom.SelectedIndexChanged += new System.EventHandler(this.cmbSeparateCharFrom_SelectedIndexChanged);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnTestDB);
			this.groupBox1.Controls.Add(this.btnCopy);
			this.groupBox1.Controls.Add(this.btnClearSet);
			this.groupBox1.Controls.Add(this.btnEgSet);
			this.groupBox1.Controls.Add(this.txtbSQL);
			this.groupBox1.Controls.Add(this.button2);
			this.groupBox1.Controls.Add(this.txtbCONDITION);
			this.groupBox1.Controls.Add(this.lblCONDITION);
			this.groupBox1.Controls.Add(this.txtbTABLENAME);
			this.groupBox1.Controls.Add(this.label10);
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// btnTestDB
			// 
			resources.ApplyResources(this.btnTestDB, "btnTestDB");
			this.btnTestDB.Name = "btnTestDB";
			this.btnTestDB.UseVisualStyleBackColor = true;
			// 
			// btnCopy
			// 
			resources.ApplyResources(this.btnCopy, "btnCopy");
			this.btnCopy.Name = "btnCopy";
			this.btnCopy.UseVisualStyleBackColor = true;
			// 
			// btnClearSet
			// 
			resources.ApplyResources(this.btnClearSet, "btnClearSet");
			this.btnClearSet.Name = "btnClearSet";
			this.btnClearSet.UseVisualStyleBackColor = true;
			// 
			// btnEgSet
			// 
			resources.ApplyResources(this.btnEgSet, "btnEgSet");
			this.btnEgSet.Name = "btnEgSet";
			this.btnEgSet.UseVisualStyleBackColor = true;
			this.btnEgSet.Click += new System.EventHandler(this.btnEgSet_Click);
			// 
			// txtbSQL
			// 
			resources.ApplyResources(this.txtbSQL, "txtbSQL");
			this.txtbSQL.Name = "txtbSQL";
			this.txtbSQL.ReadOnly = true;
			// 
			// button2
			// 
			resources.ApplyResources(this.button2, "button2");
			this.button2.Name = "button2";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// txtbCONDITION
			// 
			resources.ApplyResources(this.txtbCONDITION, "txtbCONDITION");
			this.txtbCONDITION.Name = "txtbCONDITION";
			// 
			// lblCONDITION
			// 
			resources.ApplyResources(this.lblCONDITION, "lblCONDITION");
			this.lblCONDITION.Name = "lblCONDITION";
			// 
			// txtbTABLENAME
			// 
			resources.ApplyResources(this.txtbTABLENAME, "txtbTABLENAME");
			this.txtbTABLENAME.Name = "txtbTABLENAME";
			// 
			// label10
			// 
			resources.ApplyResources(this.label10, "label10");
			this.label10.Name = "label10";
			// 
			// dgFields
			// 
			this.dgFields.AllowUserToAddRows = false;
			this.dgFields.AllowUserToDeleteRows = false;
			this.dgFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cfieldName,
            this.cdisplayName,
            this.ctitle,
            this.bimportFlag,
            this.nimportIndex,
            this.nimportLen,
            this.bexportFlag,
            this.nexportIndex,
            this.nexportLen,
            this.cFormatStr,
            this.cCustField,
            this.nseqno,
            this.ctype,
            this.bdisplayFlag,
            this.bDataFlag,
            this.bisNumber});
			resources.ApplyResources(this.dgFields, "dgFields");
			this.dgFields.Name = "dgFields";
			this.dgFields.RowTemplate.Height = 23;
			this.dgFields.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgFields_CellClick);
			this.dgFields.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.dgFields_CellParsing);
			this.dgFields.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgFields_CellClick);
			// 
			// cfieldName
			// 
			this.cfieldName.DataPropertyName = "cfieldName";
			resources.ApplyResources(this.cfieldName, "cfieldName");
			this.cfieldName.Name = "cfieldName";
			this.cfieldName.ReadOnly = true;
			this.cfieldName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// cdisplayName
			// 
			this.cdisplayName.DataPropertyName = "cdisplayName";
			resources.ApplyResources(this.cdisplayName, "cdisplayName");
			this.cdisplayName.Name = "cdisplayName";
			this.cdisplayName.ReadOnly = true;
			this.cdisplayName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// ctitle
			// 
			this.ctitle.DataPropertyName = "ctitle";
			resources.ApplyResources(this.ctitle, "ctitle");
			this.ctitle.MaxInputLength = 16;
			this.ctitle.Name = "ctitle";
			this.ctitle.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// bimportFlag
			// 
			this.bimportFlag.DataPropertyName = "bimportFlag";
			resources.ApplyResources(this.bimportFlag, "bimportFlag");
			this.bimportFlag.Items.AddRange(new object[] {
            "Y",
            "N"});
			this.bimportFlag.Name = "bimportFlag";
			// 
			// nimportIndex
			// 
			this.nimportIndex.DataPropertyName = "nimportIndex";
			resources.ApplyResources(this.nimportIndex, "nimportIndex");
			this.nimportIndex.MaxInputLength = 2;
			this.nimportIndex.Name = "nimportIndex";
			this.nimportIndex.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// nimportLen
			// 
			this.nimportLen.DataPropertyName = "nimportLen";
			resources.ApplyResources(this.nimportLen, "nimportLen");
			this.nimportLen.Name = "nimportLen";
			this.nimportLen.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// bexportFlag
			// 
			this.bexportFlag.DataPropertyName = "bexportFlag";
			resources.ApplyResources(this.bexportFlag, "bexportFlag");
			this.bexportFlag.Items.AddRange(new object[] {
            "Y",
            "N"});
			this.bexportFlag.Name = "bexportFlag";
			// 
			// nexportIndex
			// 
			this.nexportIndex.DataPropertyName = "nexportIndex";
			resources.ApplyResources(this.nexportIndex, "nexportIndex");
			this.nexportIndex.Name = "nexportIndex";
			this.nexportIndex.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// nexportLen
			// 
			this.nexportLen.DataPropertyName = "nexportLen";
			resources.ApplyResources(this.nexportLen, "nexportLen");
			this.nexportLen.MaxInputLength = 2;
			this.nexportLen.Name = "nexportLen";
			this.nexportLen.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// cFormatStr
			// 
			this.cFormatStr.DataPropertyName = "cFormatStr";
			resources.ApplyResources(this.cFormatStr, "cFormatStr");
			this.cFormatStr.Name = "cFormatStr";
			this.cFormatStr.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// cCustField
			// 
			this.cCustField.DataPropertyName = "cCustField";
			resources.ApplyResources(this.cCustField, "cCustField");
			this.cCustField.MaxInputLength = 60;
			this.cCustField.Name = "cCustField";
			this.cCustField.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// nseqno
			// 
			this.nseqno.DataPropertyName = "nseqno";
			resources.ApplyResources(this.nseqno, "nseqno");
			this.nseqno.Name = "nseqno";
			this.nseqno.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// ctype
			// 
			this.ctype.DataPropertyName = "ctype";
			resources.ApplyResources(this.ctype, "ctype");
			this.ctype.Name = "ctype";
			this.ctype.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// bdisplayFlag
			// 
			this.bdisplayFlag.DataPropertyName = "bdisplayFlag";
			resources.ApplyResources(this.bdisplayFlag, "bdisplayFlag");
			this.bdisplayFlag.Name = "bdisplayFlag";
			this.bdisplayFlag.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// bDataFlag
			// 
			this.bDataFlag.DataPropertyName = "bDataFlag";
			resources.ApplyResources(this.bDataFlag, "bDataFlag");
			this.bDataFlag.Name = "bDataFlag";
			this.bDataFlag.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// bisNumber
			// 
			this.bisNumber.DataPropertyName = "bisNumber";
			resources.ApplyResources(this.bisNumber, "bisNumber");
			this.bisNumber.Name = "bisNumber";
			this.bisNumber.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// FrmParameterFile2
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dgFields);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.pnlTitle);
			this.Controls.Add(this.panel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmParameterFile2";
			this.Load += new System.EventHandler(this.FrmParameterFile_Load);
			this.panel1.ResumeLayout(false);
			this.pnlTitle.ResumeLayout(false);
			this.pnlTitle.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.gpbExportType.ResumeLayout(false);
			this.gpbExportType.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgFields)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel pnlTitle;
		/// <summary>
		/// Sits in pnlTitle and holds the stored separator values that the visible separator lists
		/// map to by index.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbSeparateChar;
		/// <summary>
		/// Holds the key prefixes, one for each cmbFormatType item at the same index.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbFileTypeParams;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// A DropDownList whose SelectedIndexChanged triggers the reload of all settings.
		/// </summary>
		private System.Windows.Forms.ComboBox cmbFormatType;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.ComboBox cmbSeparateFixed;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.ComboBox cmbNumberDigit;
		private System.Windows.Forms.TextBox txtbFixedSEPARATER;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox txtbQuote;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.CheckBox ckbNumberExcept;
		private System.Windows.Forms.CheckBox ckbhasTitleto;
		private System.Windows.Forms.CheckBox ckbisConfirminDelete;
		private System.Windows.Forms.ComboBox cmbSeparateCharto;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox ckbAllowEmpty;
		private System.Windows.Forms.GroupBox gpbExportType;
		private System.Windows.Forms.RadioButton rdnCount;
		private System.Windows.Forms.RadioButton rdnAll;
		private System.Windows.Forms.CheckBox ckbisDeleteExport;
		private System.Windows.Forms.ComboBox cmbFileFormatto;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox ckbhasTitleFrom;
		private System.Windows.Forms.ComboBox cmbFileTypeFrom;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox cmbSeparateCharFrom;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button btnTestDB;
		private System.Windows.Forms.Button btnCopy;
		private System.Windows.Forms.Button btnClearSet;
		private System.Windows.Forms.Button btnEgSet;
		private System.Windows.Forms.TextBox txtbSQL;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox txtbCONDITION;
		private System.Windows.Forms.Label lblCONDITION;
		private System.Windows.Forms.TextBox txtbTABLENAME;
		private System.Windows.Forms.Label label10;
		/// <summary>
		/// Bound to dtData.DefaultView, and only its designer columns are shown.
		/// </summary>
		private System.Windows.Forms.DataGridView dgFields;
		private System.Windows.Forms.DataGridViewTextBoxColumn cfieldName;
		private System.Windows.Forms.DataGridViewTextBoxColumn cdisplayName;
		private System.Windows.Forms.DataGridViewTextBoxColumn ctitle;
		/// <summary>
		/// A combo box column limited to "Y" and "N", and toggled by cell clicks.
		/// </summary>
		private System.Windows.Forms.DataGridViewComboBoxColumn bimportFlag;
		private System.Windows.Forms.DataGridViewTextBoxColumn nimportIndex;
		private System.Windows.Forms.DataGridViewTextBoxColumn nimportLen;
		private System.Windows.Forms.DataGridViewComboBoxColumn bexportFlag;
		private System.Windows.Forms.DataGridViewTextBoxColumn nexportIndex;
		private System.Windows.Forms.DataGridViewTextBoxColumn nexportLen;
		private System.Windows.Forms.DataGridViewTextBoxColumn cFormatStr;
		private System.Windows.Forms.DataGridViewTextBoxColumn cCustField;
		private System.Windows.Forms.DataGridViewTextBoxColumn nseqno;
		private System.Windows.Forms.DataGridViewTextBoxColumn ctype;
		private System.Windows.Forms.DataGridViewTextBoxColumn bdisplayFlag;
		private System.Windows.Forms.DataGridViewTextBoxColumn bDataFlag;
		private System.Windows.Forms.DataGridViewTextBoxColumn bisNumber;
	}
}
