namespace Boundary.DORREVIK
{
    /// <summary>
    /// 关于（主窗口只声明，关于信息显示在系统设置页）
    /// </summary>
    public class AboutUS : System.Windows.Forms.Form
    {
    }
}
