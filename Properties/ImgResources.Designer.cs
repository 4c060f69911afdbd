namespace BRATENO.Properties
{
    /// <summary>
    /// 生成版本的资源：机型、客户、免费版、是否需要注册、程序图标。
    /// 机型 rsSystemNo 由生成属性 MainWindow 选择（SAAS、TOOL，默认取资源值，打开 frmMainAB）。
    /// </summary>
    public class ImgResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("BRATENO.Properties.ImgResources", typeof(ImgResources).Assembly);
                return resourceMan;
            }
        }

        public static string rsSystemNo
        {
            get
            {
#if SAAS
                return DBAccess.EAI.ClsGlobal.defaultSystemNoSAAS;
#elif TOOL
                return DBAccess.EAI.ClsGlobal.defaultSystemNoBRTTOOL;
#else
                return ResourceManager.GetString("rsSystemNo");
#endif
            }
        }

        public static string rsSystemCustomer
        {
            get { return ResourceManager.GetString("rsSystemCustomer"); }
        }

        public static string isFreeVer
        {
            get { return ResourceManager.GetString("isFreeVer"); }
        }

        public static bool isNeedReg
        {
            get { return (bool)ResourceManager.GetObject("isNeedReg"); }
        }

        public static global::System.Drawing.Icon form_Icon
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("form_Icon"); }
        }
    }
}
