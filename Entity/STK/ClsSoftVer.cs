/*
 * Two plain data holders with only public string fields and no logic; every field stays null until
 * assigned.
 */
namespace Entity.STK
{
    public  class ClsSoftVer
    {
        public string firstName;
        public string secondName;
        public string thridName;
        public string name;
        public string icon;
        public string appfile;
        public string dlf;
        public string dlf2;
        public string remark;
    }

    public class ClsMsg
    {
        public string msg; public string data;
    }

}
