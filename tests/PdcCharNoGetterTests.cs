using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace PdcCharNoGetter
{
    // One class, so the tests run one after another (they share the log file).
    public class PdcCharNoGetterTests
    {
        private const string REQUIRED = "アドレス、ダンジョン名、使用キャラは必須です。";

        private static object call(string method, params object[] args)
        {
            return typeof(InsertHenseiService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Invoke(new InsertHenseiService(), args);
        }

        [Fact]
        public void mainWindowStatusLabelIsReachedThroughFormAccess()
        {
            using (Form1 form = new Form1())
            {
                FormAccess.setStatusLabel("登録中...");
                Assert.Equal("登録中...", form.getStatusLabel().Text);
            }
        }

        // remarksLength -1: the map has no "remarks" key.
        [Theory]
        [InlineData(0, "d", "c", -1, REQUIRED)]
        [InlineData(1, "", "c", -1, REQUIRED)]
        [InlineData(1, "d", "", -1, REQUIRED)]
        [InlineData(501, "d", "c", 0, "アドレスは500文字が上限です。")]
        [InlineData(1, "d", "c", 501, "備考は500文字が上限です。")]
        [InlineData(500, "d", "c", 0, null)]
        [InlineData(1, "d", "c", -1, null)]
        public void inputCheckRules(int linkLength, string dungeonName, string useChar, int remarksLength, string expected)
        {
            Dictionary<string, string> paramMap = new Dictionary<string, string> {
                { "henseiLink", new string('a', linkLength) }, { "dungeonName", dungeonName }, { "useChar", useChar } };
            if (remarksLength >= 0)
            {
                paramMap.Add("remarks", new string('r', remarksLength));
            }
            Assert.Equal(expected, call("inputCheck", paramMap));
        }

        [Fact]
        public void loggerAppendsLevelClassAndMessage()
        {
            Logger.getInstance("LoggerTest").info_start("doExe");
            Logger.getInstance("LoggerTest").debug("送信データ");
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdcCharNoGetter.log"));
            Assert.EndsWith("[INFO] LoggerTest doExe start", lines[lines.Length - 2]);
            Assert.EndsWith("[DEBUG] LoggerTest 送信データ", lines[lines.Length - 1]);
        }

        [Fact]
        public void registerStoresEntryOnlyWithRightPassword()
        {
            string stubPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/pdfo_server.py"));
            string dataFile = Path.GetTempFileName();
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + stubPath + "\" 0 secret \"" + dataFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process stub = Process.Start(info))
            {
                try
                {
                    string url = "http://127.0.0.1:" + stub.StandardOutput.ReadLine() + "/userPhp/serverMain_loginAndInsertHensei.php";
                    Dictionary<string, string> paramMap = new Dictionary<string, string> {
                        { "henseiLink", "https://example/h/1" }, { "dungeonName", "ダンジョン" }, { "useChar", "キャラ" },
                        { "remarks", "" }, { "password", "secret" } };
                    PdfoJsonResult result = register(paramMap, url);
                    Assert.Equal("0", result.resultCode);
                    Assert.Equal("編成を登録しました。", result.resultMsg);

                    paramMap["password"] = "wrong";
                    result = register(paramMap, url);
                    Assert.Equal("1", result.resultCode);
                    Assert.Equal("ログインに失敗しました。", result.resultMsg);

                    Assert.Equal(new[] { "{\"henseiLink\": \"https://example/h/1\", \"dungeonName\": \"ダンジョン\", \"useChar\": \"キャラ\", \"remarks\": \"\"}" },
                        File.ReadAllLines(dataFile));
                }
                finally
                {
                    stub.Kill();
                    File.Delete(dataFile);
                }
            }
        }

        // The service's own steps after the send, as doExe joins them.
        private static PdfoJsonResult register(Dictionary<string, string> paramMap, string url)
        {
            return (PdfoJsonResult)call("jsonDeserialized", Regex.Unescape((string)call("sendRecv", paramMap, url)));
        }
    }
}
