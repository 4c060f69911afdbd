/*
 * Converts text into a SendKeys string and types it into the focused window, waiting until the
 * keystrokes have been processed.
 */
using System.Text;
using System.Windows.Forms;

namespace Control.DORREVIK
{
    /// <summary>
    /// 键盘输出：把文字键入当前有焦点的窗口
    /// </summary>
    public class clsKeyBoard
    {
        public static void SetCharTokeyboard(string text)
        {
            StringBuilder keys = new StringBuilder();
            // CR LF becomes a single Enter and a lone CR or LF also becomes Enter, while + ^ % ~
            // are put in braces so they are typed rather than read as Shift, Ctrl, Alt or Enter.
            foreach (char c in text.Replace("\r\n", "\r"))
            {
                if (c == '\r' || c == '\n')
                    keys.Append("{ENTER}");
                else if (c == '\t')
                    keys.Append("{TAB}");
                else if ("+^%~".IndexOf(c) >= 0)
                    keys.Append('{').Append(c).Append('}');
                else
                    keys.Append(c);
            }
            SendKeys.SendWait(keys.ToString());
        }
    }
}
