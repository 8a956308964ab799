/*
 * xUnit tests covering four things: FormAccess routing to the form's status label, the inputCheck
 * rules reached through reflection, the logger's line format, and a full registration against a
 * Python stub server. Several tests read the end of the shared log file, which is why they stay in
 * one serially run class. The registration test points doExe at the stub through the PDFO_URL
 * environment variable. A timer dismisses the dialogs doExe shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace PdcCharNoGetter
{
    // One class, so the tests run one after another (they share the log file).
    public class PdcCharNoGetterTests
    {
        private static readonly string LOG_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdcCharNoGetter.log");
        private const string REQUIRED = "アドレス、ダンジョン名、使用キャラは必須です。";

        /// <summary>
        /// Only non-public methods are searched, and each is invoked on a fresh service instance.
        /// If no method matches, GetMethod returns null and the call fails with a
        /// NullReferenceException.
        /// </summary>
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
                // Passes only if the form's constructor registered it with FormAccess.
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
            // A null result means the input passed. An empty link, dungeon name or character gives
            // the required-fields message. A 501-character link or remarks exceeds the 500 limit.
            // Exactly 500 characters, or no remarks key at all, passes.
            Assert.Equal(expected, call("inputCheck", paramMap));
        }

        [Fact]
        public void loggerAppendsLevelClassAndMessage()
        {
            Logger.getInstance("LoggerTest").info_start("doExe");
            Logger.getInstance("LoggerTest").debug("送信データ");
            string[] lines = File.ReadAllLines(LOG_FILE);
            // The two calls are the most recent appends, so they are the last and second-to-last
            // lines.
            Assert.EndsWith("[INFO] LoggerTest doExe start", lines[lines.Length - 2]);
            Assert.EndsWith("[DEBUG] LoggerTest 送信データ", lines[lines.Length - 1]);
        }

        [Fact]
        public void registerStoresEntryOnlyWithRightPassword()
        {
            // Resolves the stub script four directories above the test output folder.
            string stubPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/pdfo_server.py"));
            string dataFile = Path.GetTempFileName();
            ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + stubPath + "\" 0 secret \"" + dataFile + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process stub = Process.Start(info))
            {
                try
                {
                    Environment.SetEnvironmentVariable("PDFO_URL", "http://127.0.0.1:" + stub.StandardOutput.ReadLine() + "/userPhp/serverMain_loginAndInsertHensei.php");
                    Dictionary<string, string> paramMap = new Dictionary<string, string> {
                        { "henseiLink", "https://example/h/1" }, { "dungeonName", "ダンジョン" }, { "useChar", "キャラ" },
                        { "remarks", "" }, { "password", "secret" } };
                    string log = register(paramMap);
                    Assert.Contains("resultCode：0", log);
                    Assert.Contains("resultMsg ：編成を登録しました。", log);

                    // The same map is sent again, with only the password changed.
                    paramMap["password"] = "wrong";
                    log = register(paramMap);
                    Assert.Contains("resultCode：1", log);
                    Assert.Contains("resultMsg ：ログインに失敗しました。", log);
                    Assert.Contains("errMsg    ：パスワードが違います。\n再入力してください。", log);

                    // The data file holds exactly one line, so only the correct-password attempt
                    // was stored. The stored line has no password field.
                    Assert.Equal(new[] { "{\"henseiLink\": \"https://example/h/1\", \"dungeonName\": \"ダンジョン\", \"useChar\": \"キャラ\", \"remarks\": \"\"}" },
                        File.ReadAllLines(dataFile));
                }
                finally
                {
                    // Runs even when an assertion fails, so the stub process and temp file never
                    // outlive the test.
                    stub.Kill();
                    File.Delete(dataFile);
                }
            }
        }

        // Runs doExe as the window's button does, pressing OK on each message box; returns what it logged of the reply.
        private static string register(Dictionary<string, string> paramMap)
        {
            // A Windows Forms timer ticks on the calling thread's message loop, so it can only
            // fire while doExe is waiting inside a modal loop. Each tick sets the first open
            // form's DialogResult to OK.
            using (Timer timer = new Timer { Interval = 100, Enabled = true })
            {
                timer.Tick += (s, e) => { if (Application.OpenForms.Count > 0) Application.OpenForms[0].DialogResult = DialogResult.OK; };
                new InsertHenseiService().doExe(paramMap);
            }
            string log = File.ReadAllText(LOG_FILE);
            // Keeps only the text from the last "resultCode" onward, so earlier replies in the
            // shared log are ignored. If none was logged, LastIndexOf returns -1 and Substring
            // throws.
            return log.Substring(log.LastIndexOf("resultCode"));
        }
    }
}
