/*
 * Registration record held in public fields with defaults; register in ClsWEIXINRunURL reads only
 * softtype from it. The constructor reassigns the same defaults as the initializers.
 * permitmonthnum and moduleright are private, so Json.NET with default settings neither reads nor
 * writes them.
 */
namespace Entity.STK
{
    /// <summary>
    /// 注册码
    /// </summary>
    public class ClsRegister
    {
        public int agentid = 0;
        public int softtype = 0;
        public string  regcode;
        public string machinecode;
        public string phone;
        public string companyname;
        public string trade;
        public string email;
        public int status = 0;
        public string regisdate;
        public string checkcode;
        public int userid = 0;
        public string weixin;
        public string remark;
        public string agentname;
        int permitmonthnum = 0;


        public string modelno;
      string moduleright;
      public int istest = 2;
      public int ischangephone = 0;
      public string soft;

       
        public ClsRegister()
        {
            softtype=0;
            agentid = 0;
            status = 0;
            userid = 0;
             permitmonthnum = 0;
            istest = 2;
            moduleright = "";
        }



    }
}
