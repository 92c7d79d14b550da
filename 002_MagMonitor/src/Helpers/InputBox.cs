/*
 * Shows a modal prompt with one text box and returns what the user typed, or null on Cancel. The
 * static ShowDialog builds a private instance, sizes it to the question, applies the
 * InputBoxOptions flags and attaches an optional validator to ValidatingEx. GetInteger and
 * GetDateTime pass ShowDialog a validator that also parses the text, leaving the parsed value in a
 * captured local. AutoValidate is disabled, so checks run only when btnOK_Click calls
 * OnValidating, and the form closes with OK only if they pass; Cancel closes without validating.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Helpers
{
    // Encapsulate the input dialog in a form, so that we can keep track of its state, do validation,
    // etc.
    public class InputBox : Form
    {
        /// <summary>
        /// Returns null to accept the text, or the error message to show beside the text box while
        /// the dialog stays open.
        /// </summary>
        public event ValidatingExHandler ValidatingEx;
        /// <summary>
        /// Flags passed to ShowDialog; OnValidating reads only EmptyStringAllowed from them.
        /// </summary>
        private InputBoxOptions m_options;
        private System.ComponentModel.IContainer components;
        private Label lblQuestion;
        private Button btnOK;
        private Button btnCancel;
        private TextBox txtResponse;
        private ErrorProvider error;

        /// <summary>
        /// Private, so instances come only from ShowDialog, which fills in the controls after
        /// construction.
        /// </summary>
        private InputBox(InputBoxOptions options)
        {
            InitializeComponent();
            m_options = options;
        }

        // OnValidating is an override, that forces validation before closing the form.
        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);
            error.Clear();

            // An empty box fails unless EmptyStringAllowed is set; whitespace-only text does not
            // count as empty here.
            if (txtResponse.Text.Length == 0 &&
                ((m_options & InputBoxOptions.EmptyStringAllowed) == 0))
            {
                e.Cancel = true;
                error.SetError(txtResponse, "Answer cannot be left blank");
            }

            // The custom validator runs only if the built-in check passed, so at most one message
            // is shown.
            if ((e.Cancel == false) && (ValidatingEx != null))
            {
                string errs = ValidatingEx(txtResponse.Text);
                if (errs != null)
                {
                    e.Cancel = true;
                    error.SetError(txtResponse, errs);
                }
            }
        }

        // ShowDialog is a static wrapper that goes through the steps of creating a new form, configuring
        // it, displaying it and getting the answer.
        public static string ShowDialog(IWin32Window parent, string title, string question, string answer = null,
            InputBoxOptions options = InputBoxOptions.Cancelable, ValidatingExHandler validator = null)
        {
            if (string.IsNullOrWhiteSpace(title))
                throw new ArgumentException("Must have a title");
            if (string.IsNullOrWhiteSpace(question))
                throw new ArgumentException("Must have a question");
            // Perform the actual setup and construction of the dialog form
            InputBox dialog = new InputBox(options);
            dialog.SuspendLayout();
            dialog.Text = title;
            dialog.lblQuestion.Text = question;
            // resize as appropriate
            Size newsize = TextRenderer.MeasureText(question, dialog.Font,
                new Size(dialog.lblQuestion.Width, 0), TextFormatFlags.WordBreak);
            // The label's design height is 0, so the form grows by exactly the measured text
            // height; for text measured 26 pixels tall, both the form and the label gain 26. The
            // text box and buttons are anchored to the bottom, so they move down with it.
            dialog.Height += newsize.Height;
            dialog.lblQuestion.Height = newsize.Height;

            if (answer != null) dialog.txtResponse.Text = answer;

            // the caller may forbid cancelation
            if ((options & InputBoxOptions.Cancelable) == 0)
            {
                // Hiding the control box also removes the title-bar close button.
                dialog.btnCancel.Visible = false;
                dialog.ControlBox = false;
            }

            // multiline answers are only allowed when the caller asks for them
            if ((options & InputBoxOptions.MultiLine) != 0)
                dialog.FormBorderStyle = FormBorderStyle.SizableToolWindow;

            dialog.ResumeLayout();
            
            if (validator != null)
                dialog.ValidatingEx += validator;

            if ((options & InputBoxOptions.MultiLine) != 0)
            {
                // The anchor is set after ResumeLayout, so the height added below goes to the text
                // box, taking its 20-pixel design height to about 40.
                dialog.txtResponse.Multiline = true;
                dialog.txtResponse.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left| AnchorStyles.Right;
                dialog.txtResponse.AcceptsReturn = true;
                dialog.Height += dialog.txtResponse.Height;
            }

            DialogResult result;
            if (parent == null)
                result = dialog.ShowDialog();
            else
                result = dialog.ShowDialog(parent);
            
            // Cancel is reported as null, so callers can tell it apart from an empty answer when
            // empty strings are allowed. A dialog shown modally is only hidden on close, so it is
            // disposed here.
            var response = (result == DialogResult.Cancel) ? null : dialog.txtResponse.Text;
            dialog.Dispose();
            return response;
        }

        // GetInteger() provides a simple wrapper that converts strings to integers.
        public static int? GetInteger(IWin32Window parent, string title, string prompt,
            int? answer = null, bool cancelable = true, int? min = null, int? max = null,
            ValidatingIntExHandler validator = null)
        {
            // The validator lambda writes tmp on every OK attempt, so a non-null response means
            // the last check passed and tmp holds that parsed value.
            int tmp = 0;
            var options = cancelable ? InputBoxOptions.Cancelable : InputBoxOptions.None;
            string response = ShowDialog(parent, title, prompt,
                (answer.HasValue ? answer.Value.ToString() : null), options,
                input =>
                {
                    // Checks run in order (parse, min, max, then the caller's validator), and the
                    // first failing message is returned; with min 1, input "0" yields "Value
                    // cannot be lower than 1".
                    if (!int.TryParse(input, out tmp))
                    {
                        return string.Format("{0} is not an integer value", input);
                    }
                    else if ((min.HasValue) && (tmp < min.Value))
                    {
                        return string.Format("Value cannot be lower than {0}", min.Value);
                    }
                    else if ((max.HasValue) && (tmp > max.Value))
                    {
                        return string.Format("Value cannot be higher than {0}", max.Value);
                    }
                    else if (validator != null)
                    {
                        var err = validator(tmp);
                        if (err != null) return err;
                    }
                    return null;
                }
                );
            return (response != null) ? (int?)tmp : null;
        }

        public static bool GetDateTime(IWin32Window parent, string prompt, out DateTime response)
        {
            DateTime temp;
            // The current time, in the general "G" format, is the default answer; temp is
            // overwritten by each successful parse in the validator.
            response = temp = DateTime.Now;
            string answer = ShowDialog(parent, "Enter Date/Time", prompt, response.ToString("G"), InputBoxOptions.Cancelable,
                input => DateTime.TryParse(input, out temp) ? null : "Invalid Date/Time: " + input);
            // On cancel the method returns false, and response keeps the current time.
            if (answer == null) return false;
            response = temp;
            return true;
        }

        // Event handler for the OK button, that forces validation.
        private void btnOK_Click(object sender, EventArgs e)
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
            // Validation is run here by hand because AutoValidate is disabled; a cancelled result
            // leaves the dialog open with the error shown.
            OnValidating(args);

            if (args.Cancel == false)
            {
                this.DialogResult = DialogResult.OK;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// btnCancel does not cause validation and returns DialogResult.Cancel directly; the zero
        /// label height and the bottom anchor on txtResponse are what ShowDialog's resizing builds
        /// on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblQuestion = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtResponse = new System.Windows.Forms.TextBox();
            this.error = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.error)).BeginInit();
            this.SuspendLayout();
            // 
            // lblQuestion
            // 
            this.lblQuestion.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lblQuestion.Location = new System.Drawing.Point(13, 13);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(304, 0);
            this.lblQuestion.TabIndex = 0;
            this.lblQuestion.Text = "label1";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(234, 42);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.CausesValidation = false;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(153, 42);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtResponse
            // 
            this.txtResponse.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtResponse.Location = new System.Drawing.Point(12, 16);
            this.txtResponse.Name = "txtResponse";
            this.txtResponse.Size = new System.Drawing.Size(297, 20);
            this.txtResponse.TabIndex = 0;
            // 
            // error
            // 
            this.error.ContainerControl = this;
            // 
            // InputBox
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(329, 77);
            this.Controls.Add(this.txtResponse);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblQuestion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "InputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.error)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
