/*
 * A group box whose caption is a check box: checking it enables every other child control and
 * unchecking disables them, including controls added later. A CheckedChanging handler can veto a
 * click; the box is then flipped back, and m_reversing swallows the second CheckedChanged that the
 * flip causes. m_value backs both InternalValue and ExternalValue. ExternalValue reads as null
 * while unchecked, so changes to Checked or InternalValue raise ExternalValueChanged, and setting
 * ExternalValue raises InternalValueChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PointOfSales
{
    [System.ComponentModel.ToolboxItem(true)]
    public class CheckedGroupBox : System.Windows.Forms.GroupBox
    {
        private CheckBox chk;
        private object m_value;
        /// <summary>
        /// True only between a vetoed change and the reverting CheckedChanged that the veto
        /// triggers.
        /// </summary>
        private bool m_reversing;

        public event EventHandler CheckedChanged;
        public event EventHandler<CancelEventArgs> CheckedChanging;
        public EventHandler ExternalValueChanged;
        public EventHandler InternalValueChanged;

        public CheckedGroupBox()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.chk = new CheckBox();
            this.SuspendLayout();
            this.chk.Checked = false;
            this.Controls.Add(this.chk);
            this.chk.Name = "chk";
            this.chk.AutoSize = true;
            this.chk.Location = new Point(6, 0);
            this.chk.UseVisualStyleBackColor = true;
            this.chk.CheckedChanged += Chk_CheckedChanged;
            this.ResumeLayout();
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // The caption check box itself stays enabled, or the group could never be switched
            // back on.
            if (e.Control != this.chk)
                e.Control.Enabled = this.Checked;
        }

        [DefaultValue("")]
        public override string Text
        {
            get { return this.chk.Text; }
            set
            {
                this.chk.Text = value;
                // The text is stored on the check box, so the box's own TextChanged does not reach
                // this control, and OnTextChanged is raised here.
                this.OnTextChanged(EventArgs.Empty);
            }
        }

        public override BindingContext BindingContext
        {
            get
            {
                return base.BindingContext;
            }
            set
            {
                base.BindingContext = value;
            }
        }

        [DefaultValue(false)]
        public bool Checked
        {
            get
            {
                return this.chk.Checked;
            }
            set
            {
                if (value != this.chk.Checked)
                {
                    // Assigning chk.Checked runs Chk_CheckedChanged, including any veto, before
                    // ExternalValueChanged is raised.
                    this.chk.Checked = value;
                    OnExternalValueChanged();
                }
            }
        }

        public object InternalValue
        {
            get { return m_value; }
            set
            {
                this.m_value = value;
                OnExternalValueChanged();
            }
        }

        public object ExternalValue
        {
            get
            {
                return (this.Checked) ? m_value : null;
            }
            set
            {
                this.m_value = value;
                OnInternalValueChanged();
            }
        }

        void OnExternalValueChanged()
        {
            if (ExternalValueChanged != null) ExternalValueChanged(this, EventArgs.Empty);
        }

        void OnInternalValueChanged()
        {
            if (InternalValueChanged != null) InternalValueChanged(this, EventArgs.Empty);
        }

        private void Chk_CheckedChanged(object sender, EventArgs e)
        {
            if (m_reversing)
            {
                m_reversing = false;
                return;
            }

            if (CheckedChanging != null)
            {
                var args = new CancelEventArgs();
                CheckedChanging(this, args);
                if (args.Cancel)
                {
                    m_reversing = true;
                    // This assignment re-enters the handler, which sees m_reversing, clears it and
                    // returns without touching the children or raising CheckedChanged.
                    this.chk.Checked = !this.chk.Checked;
                    return;
                }
            }

            foreach (Control cntrl in this.Controls)
            {
                if (cntrl != this.chk)
                    cntrl.Enabled = this.chk.Checked;
            }
            if (CheckedChanged != null) CheckedChanged(this, EventArgs.Empty);
        }
    }
}
