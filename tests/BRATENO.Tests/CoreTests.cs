using System;
using System.IO;
using Control.DORREVIK;
using DBAccess.EAI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRATENO.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// A fresh folder for the config file, the local store and the log, and the settings back at
        /// their defaults (the first run writes them into the new config). Mono's file dialogs open in
        /// this folder too, not in the last folder saved in ~/.mono/mwf_config: one that is gone makes
        /// the dialog refuse its file, and one with pictures can lock it while it draws thumbnails.
        /// </summary>
        public static string NewConfigPath()
        {
            typeof(ClsParameterControl).TypeInitializer.Invoke(null, null);
            string path = Path.Combine(Path.GetTempPath(), "brateno-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            ClsGlobal.xmlConfigPath = path;
            Type dialogConfig = typeof(System.Windows.Forms.Form).Assembly.GetType("System.Windows.Forms.MWFConfig");
            if (dialogConfig != null)
                dialogConfig.GetMethod("SetValue").Invoke(null, new object[] { "FileDialog", "LastFolder", path });
            return path;
        }

        [Fact]
        public void FirstRunCreatesConfigWithResourceSystemNo()
        {
            NewConfigPath();
            ClsGlobal.defaultSystemNo = "X7";
            ClsParameterControl.defaultSystemNo = string.Empty;

            ClsParameterControl.Freshvalues();
            ClsParameterControl.FreshGlobalValues();

            Assert.True(File.Exists(ClsParameterControl.ConfigFile));
            Assert.Equal("X7", ClsGlobal.defaultSystemNo);
        }

        [Fact]
        public void SavedSettingsComeBackIntoClsGlobal()
        {
            NewConfigPath();
            ClsParameterControl.defaultSystemNo = "WIFI";
            ClsParameterControl.defaultSocketPort = 3000;
            ClsParameterControl.isInsertDB = true;
            ClsParameterControl.defaultBarcodeSeparate = "Tab";
            ClsParameterControl.connectionsoftPass = "secret";
            ClsParameterControl.Savevalues();

            ClsParameterControl.defaultSystemNo = "9800";
            ClsParameterControl.defaultSocketPort = 1;
            ClsParameterControl.isInsertDB = false;
            ClsParameterControl.Freshvalues();
            ClsParameterControl.FreshGlobalValues();

            Assert.Equal("WIFI", ClsGlobal.defaultSystemNo);
            Assert.Equal(3000, ClsGlobal.defaultSocketPort);
            Assert.True(ClsGlobal.isInsertDB);
            Assert.Equal("Tab", ClsGlobal.defaultBarcodeSeparate);
            Assert.Equal("secret", ClsParameterControl.connectionsoftPass);
            Assert.Equal(string.Empty, ClsGlobal.connectionsoftPass);
            ClsParameterControl.isInsertDB = false;
            ClsParameterControl.FreshGlobalValues();
        }

        [Fact]
        public void GetSqlStringQuotesAndDoublesQuotes()
        {
            Assert.Equal("'O''Brien'", ClsCommon.GetSqlString("O'Brien"));
            Assert.Equal("''", ClsCommon.GetSqlString(null));
        }
    }
}
