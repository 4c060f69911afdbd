/*
 * Empty class with only a parameterless constructor and no state.
 */
namespace Control.DORREVIK
{
    /// <summary>
    /// 串口实时数据解析的基类
    /// </summary>
    public class ClsCOMMonitorControl
    {
        public ClsCOMMonitorControl()
        {
        }
    }
}
