/*
 * Registers a form's entries with a remote server: doExe validates the parameter map with
 * inputCheck, asks the user to confirm, posts every entry as form fields through sendRecv, then
 * decodes the JSON reply with jsonDeserialized and shows its resultMsg. Each stage runs only after
 * the previous one succeeds. All progress, including the sent fields with the password masked,
 * goes to the one static logger shared by the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PdcCharNoGetter
{
    /// <summary>
    /// インサート画面ビジネスロジック。
    /// </summary>
    public class InsertHenseiService
    {
        private static Logger LOGGER = Logger.getInstance(typeof(InsertHenseiService).Name);

        public InsertHenseiService()
        {
        }

        public void doExe(Dictionary<string, string> paramMap)
        {
            LOGGER.info_start("doExe");

            // 入力チェック
            string errMes = inputCheck(paramMap);
            // A non-null message means validation failed, so nothing is sent and control goes
            // straight to the end log.
            if (errMes != null)
            {
                MessageBox.Show(errMes, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                // 確認メッセージ表示
                DialogResult result = MessageBox.Show("情報をPDFOに登録しますか？", "確認", MessageBoxButtons.OKCancel);

                if (result == DialogResult.Cancel)
                {
                    LOGGER.info("登録キャンセル");
                }
                else if (result == DialogResult.OK)
                {
                    LOGGER.info("登録開始");
                    string url = "https://register.example/userPhp/serverMain_loginAndInsertHensei.php";
                    // The PDFO_URL environment variable, when set, replaces the built-in endpoint.
                    url = Environment.GetEnvironmentVariable("PDFO_URL") ?? url;
                    string res = sendRecv(paramMap, url);

                    // Only the log copy is unescaped; the raw reply goes to the deserializer so
                    // its JSON escapes stay intact.
                    string resLog = Regex.Unescape(res);  // ログ用にUnicodeエスケープデータをデコード
                    LOGGER.debug("受信データ：" + resLog);

                    // Json文字列を中継クラスにデシリアライズしてメッセージの取り出し
                    PdfoJsonResult jsonResult = jsonDeserialized(res);
                    LOGGER.info("resultCode：" + jsonResult.resultCode);
                    LOGGER.info("resultMsg ：" + jsonResult.resultMsg);
                    LOGGER.info("errMsg    ：" + jsonResult.errMsg);

                    // 結果メッセージ表示
                    MessageBox.Show(jsonResult.resultMsg);
                }
            }

            LOGGER.info_end("doExe");
        }

        /// <summary>
        /// 入力チェック。
        /// </summary>
        /// <param name="paramMap"></param>
        /// <returns></returns>
        private string inputCheck(Dictionary<string, string> paramMap)
        {
            string result = null;

            // The indexer is used directly, so these three keys must exist in the map; an empty
            // string is rejected just like null.
            if (paramMap["henseiLink"] == null || "".Equals(paramMap["henseiLink"]) ||
                paramMap["dungeonName"] == null || "".Equals(paramMap["dungeonName"]) ||
                paramMap["useChar"] == null || "".Equals(paramMap["useChar"]))
            {
                result = "アドレス、ダンジョン名、使用キャラは必須です。";
            }

            // Each later check is skipped once a message is set, so only the first failure is
            // reported; a 500-character link passes, 501 fails.
            if (result == null && paramMap["henseiLink"].Length > 500)
            {
                result = "アドレスは500文字が上限です。";
            }

            // Remarks are optional: the key may be absent or its value null, and only its length
            // is limited.
            if (result == null && paramMap.ContainsKey("remarks") && paramMap["remarks"] != null && paramMap["remarks"].Length > 500)
            {
                result = "備考は500文字が上限です。";
            }

            return result;
        }

        /// <summary>
        /// Jsonデシリアライズ
        /// </summary>
        /// <param name="resText"></param>
        /// <returns></returns>
        private static PdfoJsonResult jsonDeserialized(string resText)
        {
            // Jsonシリアライザー準備
            DataContractJsonSerializer s = new DataContractJsonSerializer(typeof(PdfoJsonResult));

            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(resText), false))
            {
                // Fields are matched to the JSON keys named in the DataMember attributes of the
                // result class.
                return (PdfoJsonResult)s.ReadObject(ms);
            }
        }

        /// <summary>
        /// PDFOと接続し、受信データを返す処理。
        /// </summary>
        /// <param name="url"></param>
        /// <param name="paramMap"></param>
        /// <returns></returns>
        private static string sendRecv(Dictionary<string, string> paramMap, string url)
        {
            // Webクライアント
            WebClient wc = new WebClient();

            // メッセージをPOSTで送信し受信する
            System.Collections.Specialized.NameValueCollection col = new System.Collections.Specialized.NameValueCollection();
            foreach (string key in paramMap.Keys)
            {
                string wStr = paramMap[key];
                // The real value is added before the masking below, so the password is sent intact
                // while only the log shows asterisks.
                col.Add(key, wStr);

                if ("password".Equals(key))
                {
                    wStr = "****";  // パスワードログは出さない
                }

                LOGGER.debug("送信データ：" + key + ", " + wStr);
            }
            // この中でPOST送信して受信する
            byte[] resData = wc.UploadValues(url, col);

            wc.Dispose();

            // The reply bytes are always decoded as UTF-8.
            return Encoding.UTF8.GetString(resData);
        }

    }
}
