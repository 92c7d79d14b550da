/*
 * An exception that carries a dialog title and shows its message in an error box only when both
 * title and message are non-null, so the parameterless form shows nothing.
 */
using System;
using System.Windows.Forms;

namespace Helpers
{
    public class MsgBoxException : Exception
    {
        public readonly string Title;

        public MsgBoxException() : base(null)
        { Title = null; }

        public MsgBoxException(string msg, string title)
            : base(msg)
        { Title = title; }

        public void ShowMsgBox()
        {
            if (Title != null && Message != null)
            {
                MessageBox.Show(Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
