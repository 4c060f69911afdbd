/*
 * Sets a form's icon to the global application icon only when requested and that icon is non-null.
 */
using System.Windows.Forms;
using DBAccess.EAI;

namespace Boundary.EAI
{
    /// <summary>
    /// 窗体的共用设置：程序图标
    /// </summary>
    public class ClsFormProcess2
    {
        public ClsFormProcess2(Form form, bool setIcon)
        {
            if (setIcon && ClsGlobal.appicon != null)
                form.Icon = ClsGlobal.appicon;
        }
    }
}
