/*
 * Wraps a SaveFileDialog and, after a file is chosen, shows a small modal form with a drop-down of
 * encoding names. The caller sets Filter, calls ShowDialog, and reads FileName and EncodingType
 * once OK comes back.
 */
using System;
using System.Windows.Forms;

namespace Boundary.EAI
{
    /// <summary>
    /// 导出文本文件的编码
    /// </summary>
    public enum EncodingType
    {
        GB2312,
        UNICODE,
        UTF8,
        UTF32
    }

    /// <summary>
    /// 保存文件对话框：选好文件后再选择文件编码
    /// </summary>
    public class SaveFileDialogWithEncoding
    {
        private SaveFileDialog dialog = new SaveFileDialog();

        /// <summary>
        /// Preselects the drop-down and receives the user's choice; it changes only when both
        /// dialogs end with OK.
        /// </summary>
        public EncodingType EncodingType { get; set; } = EncodingType.GB2312;

        public string Filter
        {
            set { dialog.Filter = value; }
        }

        public string FileName
        {
            get { return dialog.FileName; }
        }

        public DialogResult ShowDialog()
        {
            if (dialog.ShowDialog() != DialogResult.OK) return DialogResult.Cancel;
            using (Form frm = new Form())
            {
                ComboBox cmbEncoding = new ComboBox();
                Button btnOK = new Button();
                Button btnCancel = new Button();
                frm.Text = "选择文件编码";
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.MinimizeBox = false;
                frm.MaximizeBox = false;
                frm.ClientSize = new System.Drawing.Size(260, 80);
                cmbEncoding.DropDownStyle = ComboBoxStyle.DropDownList;
                cmbEncoding.SetBounds(12, 12, 236, 21);
                cmbEncoding.Items.AddRange(Enum.GetNames(typeof(EncodingType)));
                // Enum.GetNames lists names by value, so list index and enum value coincide while
                // the members stay numbered 0 to 3; UTF8, value 2, selects item 2.
                cmbEncoding.SelectedIndex = (int)EncodingType;
                btnOK.Text = "确定";
                btnOK.DialogResult = DialogResult.OK;
                btnOK.SetBounds(92, 45, 75, 23);
                btnCancel.Text = "取消";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.SetBounds(173, 45, 75, 23);
                frm.Controls.AddRange(new System.Windows.Forms.Control[] { cmbEncoding, btnOK, btnCancel });
                frm.AcceptButton = btnOK;
                frm.CancelButton = btnCancel;
                // If the encoding form is canceled, FileName still holds the chosen path but
                // EncodingType keeps its earlier value.
                if (frm.ShowDialog() != DialogResult.OK) return DialogResult.Cancel;
                EncodingType = (EncodingType)cmbEncoding.SelectedIndex;
                return DialogResult.OK;
            }
        }
    }
}
