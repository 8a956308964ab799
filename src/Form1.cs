/*
 * Builds a window with one labelled text box per row of FIELDS, the password row masked, plus a
 * register button under the last row and a status strip. Clicking the button copies every box's
 * text into a map keyed by the send key and passes it to InsertHenseiService.doExe. Status text is
 * set through FormAccess before and after that call. The constructor hands itself to
 * FormAccess.init, which the tests show lets FormAccess.setStatusLabel reach this form's label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PdcCharNoGetter
{
    /// <summary>
    /// メイン画面。編成情報とパスワードを入力して登録する。
    /// </summary>
    public class Form1 : Form
    {
        // 送信キーと項目名
        private static readonly string[,] FIELDS = {
            { "henseiLink", "アドレス" }, { "dungeonName", "ダンジョン名" }, { "useChar", "使用キャラ" },
            { "remarks", "備考" }, { "password", "パスワード" } };

        /// <summary>
        /// Keyed by the send key in the first column of FIELDS; Add throws on a repeated key, so
        /// the send keys in FIELDS must stay unique.
        /// </summary>
        private readonly Dictionary<string, TextBox> textBoxes = new Dictionary<string, TextBox>();
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();

        public Form1()
        {
            Text = "PdcCharNoGetter";
            ClientSize = new System.Drawing.Size(480, 220);
            TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            for (int i = 0; i < FIELDS.GetLength(0); i++)
            {
                // A PasswordChar of '\0' leaves the text visible, so only the "password" row shows
                // asterisks.
                TextBox textBox = new TextBox { Dock = DockStyle.Fill, PasswordChar = "password".Equals(FIELDS[i, 0]) ? '*' : '\0' };
                panel.Controls.Add(new Label { Text = FIELDS[i, 1], AutoSize = true, Anchor = AnchorStyles.Left }, 0, i);
                panel.Controls.Add(textBox, 1, i);
                textBoxes.Add(FIELDS[i, 0], textBox);
            }
            Button button = new Button { Text = "登録" };
            button.Click += button_Click;
            // The button sits one row below the fields, so with five fields it goes in row 5,
            // column 1.
            panel.Controls.Add(button, 1, FIELDS.GetLength(0));

            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(statusLabel);
            Controls.Add(panel);
            Controls.Add(statusStrip);
            // Called once all controls exist; the status-label test depends on this call to route
            // FormAccess.setStatusLabel to this form.
            FormAccess.init(this);
        }

        public ToolStripStatusLabel getStatusLabel()
        {
            return statusLabel;
        }

        private void button_Click(object sender, EventArgs e)
        {
            Dictionary<string, string> paramMap = new Dictionary<string, string>();
            foreach (KeyValuePair<string, TextBox> pair in textBoxes)
            {
                // Every box goes in, even when empty, so the map always holds all five keys,
                // including the password.
                paramMap.Add(pair.Key, pair.Value.Text);
            }

            FormAccess.setStatusLabel("登録中...");
            FormAccess.doEvents();
            // The call runs inside the click handler on the UI thread, so the closing status text
            // is only set after doExe returns.
            new InsertHenseiService().doExe(paramMap);
            FormAccess.setStatusLabel("登録処理終了");
        }
    }
}
