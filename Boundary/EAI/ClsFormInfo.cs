/*
 * Shows modal message boxes and writes log lines. Every Show* method ends in Show, which re-runs
 * itself on the owner control's thread when called from another thread, so worker threads can
 * report directly. The ShowError overload that takes an exception, and the save and operation
 * failure helpers built on it, log the full exception first. They then display only its Message
 * under the caller's text. Log lines go through ClsErrorControl.WriteLog with a type prefix, and
 * any failure there is swallowed.
 */
using System;
using System.Windows.Forms;
using DBAccess.EAI;

namespace Boundary.EAI
{
    /// <summary>
    /// 提示框与日志；可从任何线程调用
    /// </summary>
    public static class ClsFormInfo
    {
        public static void ShowError(IWin32Window owner, string msg)
        {
            Show(owner, msg, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The log gets ex.ToString(), with type, message and stack, while the box shows only
        /// ex.Message on a new line after msg.
        /// </summary>
        public static void ShowError(IWin32Window owner, string msg, Exception ex)
        {
            LogError(ex);
            ShowError(owner, msg + "\r\n" + ex.Message);
        }

        public static void ShowWarning(IWin32Window owner, string msg)
        {
            Show(owner, msg, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInformation(IWin32Window owner, string msg)
        {
            Show(owner, msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowConfirm(IWin32Window owner, string msg)
        {
            return Show(owner, msg, BRATENO.Properties.CommResource.rsConfirmation, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }

        public static DialogResult ShowConfirm3(IWin32Window owner, string msg)
        {
            return Show(owner, msg, BRATENO.Properties.CommResource.rsConfirmation, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }

        public static void ShowSaveFail(IWin32Window owner, Exception ex)
        {
            ShowError(owner, "保存失败！", ex);
        }

        public static void ShowOPFail(IWin32Window owner, Exception ex)
        {
            ShowError(owner, BRATENO.Properties.CommResource.rsOPFail, ex);
        }

        public static void ShowEditSuccess(IWin32Window owner)
        {
            ShowInformation(owner, "修改成功！");
        }

        public static void LogError(Exception ex)
        {
            Log("错误 " + ex);
        }

        public static void LogInfo(string msg)
        {
            Log("信息 " + msg);
        }

        private static void Log(string line)
        {
            try
            {
                ClsErrorControl.WriteLog(line);
            }
            catch (Exception)
            {
                //日志写不进去时不影响操作
            }
        }

        private static DialogResult Show(IWin32Window owner, string msg, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            System.Windows.Forms.Control control = owner as System.Windows.Forms.Control;
            // When owner is a Control created on another thread, the call is marshalled with
            // Invoke and blocks until the user closes the box; the nested call then sees
            // InvokeRequired as false. A null or non-Control owner is shown on the calling thread.
            if (control != null && control.InvokeRequired)
                return (DialogResult)control.Invoke(new Func<DialogResult>(() => Show(owner, msg, caption, buttons, icon)));
            return MessageBox.Show(owner, msg, caption, buttons, icon);
        }
    }
}
