/*
 * Keeps one Form1 in a static field so other code can set its status label and pump window
 * messages; init must run before setStatusLabel.
 */
using System.Windows.Forms;

namespace PdcCharNoGetter
{
    public class FormAccess
    {
        private static Form1 _form;

        private FormAccess()
        {
        }

        public static void init(Form1 form)
        {
            _form = form;
        }

        public static void setStatusLabel(string text)
        {
            _form.getStatusLabel().Text = text;
        }

        public static void doEvents()
        {
            // Processes queued window messages so the form can repaint, for example to show new
            // status text, before the caller continues.
            Application.DoEvents();
        }
    }
}
