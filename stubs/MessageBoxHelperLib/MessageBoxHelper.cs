// Stand-in for the outside MessageBoxHelperLib library, which no package registry serves: only
// the calls the helper tool makes, each a plain Windows Forms message box.
using System.Windows.Forms;

namespace MessageBoxHelperLib
{
    public static class MessageBoxHelper
    {
        public static void ShowError(string text)
        {
            MessageBox.Show(text, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowWarning(string text)
        {
            MessageBox.Show(text, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInfo(string text)
        {
            MessageBox.Show(text, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static DialogResult ShowQuery(string text)
        {
            return MessageBox.Show(text, "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
