using System.Windows.Forms;

namespace MagMonitor
{
    // This class is the base form for diagnostic windows
    public partial class frmBaseDispMsg : Form
    {
        public frmBaseDispMsg(string title)
        {
            InitializeComponent();

            Text = title;
        }

        // hide the default constructor so the derived class must pass in the title
        private frmBaseDispMsg() { InitializeComponent(); }

        // this routine just appends msg to the end of the edit text box
        // you may override this to add other processing of msg
        // allow the derived class to have some control over the data
        public virtual void AppendMsg(string msg)
        {
            txtDiag.AppendText(msg);
        }

        // Will add a string to the window, but will also add a newline to
        // the end of the string.
        public void AppendLine(string msg)
        {
            // Unlike AppendMsg, this method is not virtual, so an override of AppendMsg does not
            // see text added by AppendLine.
            txtDiag.AppendText(msg + System.Environment.NewLine);
        }
    }
}
