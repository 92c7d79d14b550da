/*
 * A label that keeps its width and sets its height to fit its word-wrapped text, measuring again
 * whenever the text, size or font changes. AutoSize is kept false, and its setter ignores any
 * assignment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    public class AutoGrowLabel : Label
    {
        protected bool m_growing;

        public AutoGrowLabel()
        {
            base.AutoSize = false;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            ResizeLabel();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            ResizeLabel();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ResizeLabel();
        }

        protected void ResizeLabel()
        {
            // Setting Height below raises OnSizeChanged, which re-enters here; m_growing makes
            // that inner call return at once.
            if (m_growing) return;
            try
            {
                // An int.MaxValue height lets every wrapped line be measured, so text wrapping to
                // three lines at the current width gives a three-line height. The finally block
                // clears the flag even if measuring fails.
                var newsize = new Size(Width, int.MaxValue);
                m_growing = true;
                newsize = TextRenderer.MeasureText(Text, this.Font, newsize, TextFormatFlags.WordBreak);
                Height = newsize.Height;
            }
            finally
            {
                m_growing = false;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
            }
        }
    }
}
