using System.Data;
using DBAccess.EAI;
using Xunit;

namespace BRATENO.Tests
{
    public class DataTests
    {
        [Fact]
        public void FreshMachineCreatesAndSeedsTheLocalStore()
        {
            CoreTests.NewConfigPath();
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHepler();
            DataTable dt = ClsGlobal.objTempDataConnect.DataQuery("select cdisplayName from FileFormat where ctype=? and cfieldName=?", "EXPORTOUT", "NUMBERDIGIT");
            Assert.Equal("2", dt.Rows[0][0].ToString());
        }
    }
}
