using System;
using System.Windows.Forms;

namespace Boundary.EAI
{
    /// <summary>
    /// 与 ClsFormInfo 相同，交给它处理
    /// </summary>
    public static class ClsFormInfo2
    {
        public static void ShowError(IWin32Window owner, string msg) { ClsFormInfo.ShowError(owner, msg); }
        public static void ShowError(IWin32Window owner, string msg, Exception ex) { ClsFormInfo.ShowError(owner, msg, ex); }
        public static void ShowWarning(IWin32Window owner, string msg) { ClsFormInfo.ShowWarning(owner, msg); }
        public static void ShowInformation(IWin32Window owner, string msg) { ClsFormInfo.ShowInformation(owner, msg); }
        public static DialogResult ShowConfirm(IWin32Window owner, string msg) { return ClsFormInfo.ShowConfirm(owner, msg); }
        public static DialogResult ShowConfirm3(IWin32Window owner, string msg) { return ClsFormInfo.ShowConfirm3(owner, msg); }
        public static void ShowSaveFail(IWin32Window owner, Exception ex) { ClsFormInfo.ShowSaveFail(owner, ex); }
        public static void ShowOPFail(IWin32Window owner, Exception ex) { ClsFormInfo.ShowOPFail(owner, ex); }
        public static void ShowEditSuccess(IWin32Window owner) { ClsFormInfo.ShowEditSuccess(owner); }
        public static void LogError(Exception ex) { ClsFormInfo.LogError(ex); }
        public static void LogInfo(string msg) { ClsFormInfo.LogInfo(msg); }
    }
}
