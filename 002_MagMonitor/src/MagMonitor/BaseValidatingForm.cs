/*
 * Base form for dialogs whose fields are checked by Validating handlers that share one
 * ErrorProvider. PerformValidation raises Validating through the OnValidating override. That
 * override first clears the error on every control, including controls nested in panels, group
 * boxes and container controls, so each run starts with no stale messages. Validated is raised
 * only when no handler cancelled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MagMonitor
{
    class BaseValidatingForm : Form
    {
        protected ErrorProvider error;
        private IContainer components;

        protected BaseValidatingForm()
        {
            InitializeComponent();
        }


        protected override void OnValidating(CancelEventArgs e)
        {
            // Errors are cleared before base.OnValidating raises Validating, so the errors set by
            // this run's handlers stay visible.
            DoAsNeeded<Control>(this.Controls,
                c => error.SetError(c, string.Empty)
                );
            base.OnValidating(e);
        }

        protected bool PerformValidation()
        {
            var args = new CancelEventArgs();
            OnValidating(args);

            // A cancelled run returns false and skips OnValidated.
            if (args.Cancel)
                return false;

            OnValidated(EventArgs.Empty);
            return true;
        }

        static void DoAsNeeded<T>(Control.ControlCollection controls, Action<T> perform) where T: class
        {
            // Controls matching T are handled, and panels, group boxes and container controls are
            // searched too, so nested fields are included. A copy is walked, since under Mono
            // SetError adds an error window to the control's parent while the loop runs.
            foreach (var cntrl in new System.Collections.ArrayList(controls))
            {
                var cast = (cntrl as T);
                var panel = (cntrl as Panel);
                GroupBox group = null;
                // A control that matches T and is also a container is handled first and then
                // searched.
                if (cast != null) 
                    perform(cast);
                if (panel != null)
                {
                    DoAsNeeded<T>(panel.Controls, perform);
                }
                else if ((group = cntrl as GroupBox) != null)
                {
                    DoAsNeeded<T>(group.Controls, perform);
                }
                else
                {
                    var cntnr = cntrl as ContainerControl;
                    if (cntnr != null)
                        DoAsNeeded<T>(cntnr.Controls, perform);
                }
            }
        }

        /// <summary>
        /// Meant for subclass Validating handlers: disabled boxes are skipped, and whitespace-only
        /// text counts as empty. It only ever sets Cancel and never clears it, so failures from
        /// other checks stand.
        /// </summary>
        protected void TestForEmpty(TextBox tb, CancelEventArgs e)
        {
            if (tb.Enabled && string.IsNullOrWhiteSpace(tb.Text))
            {
                error.SetError(tb, "This field cannot be empty");
                e.Cancel = true;
            }
            
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.error = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.error)).BeginInit();
            this.SuspendLayout();
            // 
            // error
            // 
            this.error.ContainerControl = this;
            // 
            // BaseValidatingForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "BaseValidatingForm";
            ((System.ComponentModel.ISupportInitialize)(this.error)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
