/*
 * Exercises the dialog and control helpers on the UI thread through Ui.Run. The InputBox tests
 * show a modal dialog and answer it from a WinForms timer. After each press they read the dialog's
 * private ErrorProvider to check the rejection message. The other tests build CheckedGroupBox,
 * EnumComboBox, ComboBoxMgr and AutoGrowLabel controls in memory, with no form. They check how
 * these enable their children, list and select enum values, suggest and size list items, and grow
 * with their text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Helpers;
using MagComm;
using PointOfSales;
using Xunit;

namespace Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// InputBox's private ErrorProvider field, read by reflection to learn which message a
        /// press left on the answer box.
        /// </summary>
        private static readonly FieldInfo s_error = typeof(InputBox).GetField("error", BindingFlags.NonPublic | BindingFlags.Instance);

        // Shows a modal dialog on the UI thread and answers it from a timer: each answer is typed
        // and OK pressed (null presses Cancel); the error shown after each press is kept.
        private static async Task<(T result, List<string> errors)> Answer<T>(Func<T> show, params string[] answers)
        {
            var errors = new List<string>();
            var result = await Ui.Run(() =>
            {
                var i = 0;
                // The timer is set up before show() because the modal dialog blocks that call; the
                // dialog's message loop still runs the ticks.
                var timer = new Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    var box = Application.OpenForms.OfType<InputBox>().FirstOrDefault(f => f.Visible);
                    // A tick that comes before the dialog is visible, or between dialogs, returns
                    // without using up an answer.
                    if (box == null)
                        return;
                    var answer = answers[i++];
                    // The timer turns itself off after the last answer: with two answers, i is 1
                    // after the first tick, and 2 after the second, which disables it.
                    timer.Enabled = i < answers.Length;
                    if (answer != null)
                        box.Controls["txtResponse"].Text = answer;
                    ((Button)box.Controls[answer == null ? "btnCancel" : "btnOK"]).PerformClick();
                    // Read right after the press, so errors[k] is the message left by the k-th
                    // answer.
                    errors.Add(((ErrorProvider)s_error.GetValue(box)).GetError(box.Controls["txtResponse"]));
                };
                timer.Start();
                var r = show();
                // Disposed only after the dialog has returned.
                timer.Dispose();
                return r;
            });
            return (result, errors);
        }

        [Fact]
        public async Task InputBoxReturnsTheAnswerOnOkAndNullOnCancel()
        {
            // The empty answer is rejected first, then "fine" is accepted.
            var (answer, errors) = await Answer(() => InputBox.ShowDialog(null, "Title", "Question?"), "", "fine");
            Assert.Equal(("fine", "Answer cannot be left blank"), (answer, errors[0]));
            Assert.Null((await Answer(() => InputBox.ShowDialog(null, "Title", "Question?"), (string)null)).result);
            // EmptyStringAllowed lets the same empty answer through as "".
            Assert.Equal("", (await Answer(() => InputBox.ShowDialog(null, "Title", "Question?", null, InputBoxOptions.EmptyStringAllowed), "")).result);

            (answer, errors) = await Answer(() => InputBox.ShowDialog(null, "Title", "Question?", validator: s => s == "no" ? "Not that" : null), "no", "yes");
            // The validator's message for "no" is the error shown, and "yes" is the answer
            // returned.
            Assert.Equal(("yes", "Not that"), (answer, errors[0]));
        }

        [Fact]
        public async Task GetIntegerHoldsMinAndMaxAndGetDateTimeParsesADate()
        {
            // Each answer is rejected for its own reason ("ten" does not parse, 5 is below min, 50
            // is above max) until 20 falls within 10 to 30.
            var (number, errors) = await Answer(() => InputBox.GetInteger(null, "Title", "How many?", min: 10, max: 30), "ten", "5", "50", "20");
            Assert.Equal(20, number);
            // Only the first three errors are checked, as the fourth press is accepted.
            Assert.Equal(new[] { "ten is not an integer value", "Value cannot be lower than 10", "Value cannot be higher than 30" }, errors.Take(3));

            DateTime when = default;
            // GetDateTime returns whether an answer was accepted, and passes the parsed value out
            // through when.
            var (ok, dateErrors) = await Answer(() => InputBox.GetDateTime(null, "When?", out when), "never", "2026-01-02 03:04:05");
            Assert.True(ok);
            Assert.Equal("Invalid Date/Time: never", dateErrors[0]);
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), when);
        }

        [Fact]
        public Task CheckedGroupBoxEnablesItsChildrenAndCanBeCancelled() => Ui.Run(() =>
        {
            var box = new CheckedGroupBox();
            var child = new TextBox();
            box.Controls.Add(child);
            // While the box is unchecked, the value set through ExternalValue is kept but reads as
            // null, and the children are disabled.
            box.ExternalValue = 5;
            Assert.False(child.Enabled);
            Assert.Null(box.ExternalValue);

            // Checking the box enables the children and makes the stored 5 readable again.
            box.Checked = true;
            Assert.True(child.Enabled);
            Assert.Equal(5, box.ExternalValue);
            box.Checked = false;
            Assert.False(child.Enabled);

            // A CheckedChanging handler that cancels leaves the box unchecked and its children
            // disabled.
            box.CheckedChanging += (s, e) => e.Cancel = true;
            box.Checked = true;
            Assert.False(box.Checked);
            Assert.False(child.Enabled);
        });

        [Fact]
        public Task EnumComboBoxListsDescriptionsAndSelectsByValue() => Ui.Run(() =>
        {
            var cbo = new EnumComboBox<ScaleMode>();
            // The items show the descriptions Off, Grow Only and On, so GrowOnly sits at index 1.
            Assert.Equal(new[] { "Off", "Grow Only", "On" }, cbo.Items.Cast<object>().Select(cbo.GetItemText));
            cbo.EnumValue = ScaleMode.GrowOnly;
            Assert.Equal((1, ScaleMode.GrowOnly), (cbo.SelectedIndex, cbo.EnumValue));
            // RemoveValue reports whether the value was still listed. Removing Off keeps GrowOnly
            // selected, and selecting the removed value throws.
            Assert.True(cbo.RemoveValue(ScaleMode.Off));
            Assert.False(cbo.RemoveValue(ScaleMode.Off));
            Assert.Equal(ScaleMode.GrowOnly, cbo.EnumValue);
            Assert.Throws<ArgumentOutOfRangeException>(() => cbo.EnumValue = ScaleMode.Off);
        });

        [Fact]
        public Task ReplacePlaceholderKeepsCellNameAndHandlers() => Ui.Run(() =>
        {
            var table = new TableLayoutPanel { ColumnCount = 2, RowCount = 3 };
            ComboBox cbo = new ComboBox { Name = "cboScale" };
            // A plain ComboBox in column 1, row 2 serves as the designer's placeholder.
            table.Controls.Add(cbo, 1, 2);
            var changed = 0;
            cbo.SelectedIndexChanged += (s, e) => changed++;

            // ReplacePlaceholder puts the new EnumComboBox into the same cell under the same name,
            // and points the ref variable at it.
            var placed = EnumComboBox<ScaleMode>.ReplacePlaceholder(ref cbo);
            Assert.Same(placed, cbo);
            Assert.Same(placed, table.GetControlFromPosition(1, 2));
            Assert.Equal("cboScale", placed.Name);
            // The SelectedIndexChanged handler attached to the placeholder fires once on the new
            // control.
            placed.EnumValue = ScaleMode.On;
            Assert.Equal(1, changed);
        });

        [Fact]
        public Task ComboBoxMgrSuggestsFromTheTypedTextAndSizesTheDropDown() => Ui.Run(() =>
        {
            var items = new List<KeyValuePair<int, string>> { new KeyValuePair<int, string>(1, "Alpha"), new KeyValuePair<int, string>(2, "BETA") };
            // A BindingContext is given because the combo box sits on no form, and its data source
            // would otherwise not bind.
            var cbo = new ComboBox { BindingContext = new BindingContext(), Width = 40 };
            // Items are shown through their Value property; nothing is selected at first.
            ComboBoxMgr.SetupAutoSuggest(cbo, items, "Value");
            Assert.Equal(-1, cbo.SelectedIndex);
            // Typed text selects the item whose Value matches regardless of case, so "beta" picks
            // "BETA"; text that matches no item clears the selection.
            cbo.Text = "beta";
            Assert.Equal(1, cbo.SelectedIndex);
            cbo.Text = "gamma";
            Assert.Equal(-1, cbo.SelectedIndex);

            items.Add(new KeyValuePair<int, string>(3, "A rather long name for an item in the list"));
            // RefreshDataSource takes a new list but keeps DisplayMember as "Value".
            ComboBoxMgr.RefreshDataSource(cbo, items.ToList());
            Assert.Equal("Value", cbo.DisplayMember);
            Assert.Equal("A rather long name for an item in the list", cbo.GetItemText(cbo.Items[2]));
            // The long third item makes the drop-down wider than the 40-pixel box.
            ComboBoxMgr.AdjustDropDownWidth(cbo);
            Assert.True(cbo.DropDownWidth > 40);
        });

        // .ci/run adds the CUPS queues MagPlotter and MagPrinter, the second one the default.
        [Fact]
        public Task ComboBoxMgrListsThePrintersAndSelectsTheDefault() => Ui.Run(() =>
        {
            var cbo = new ComboBox { BindingContext = new BindingContext() };
            ComboBoxMgr.SetupPrinters(cbo);
            var printers = cbo.Items.Cast<string>().ToList();
            Assert.Contains("MagPlotter", printers);
            Assert.Contains("MagPrinter", printers);
            Assert.Equal("MagPrinter", cbo.SelectedItem);

            // Passing false leaves no printer selected.
            ComboBoxMgr.SetupPrinters(cbo, false);
            Assert.Equal(-1, cbo.SelectedIndex);
        });

        [Fact]
        public Task AutoGrowLabelGrowsWithItsWrappedText() => Ui.Run(() =>
        {
            var label = new AutoGrowLabel { Width = 60, Text = "one" };
            var oneLine = label.Height;
            // Setting AutoSize is undone. The label keeps its 60-pixel width and grows in height
            // to fit the wrapped text, here to more than two lines.
            label.AutoSize = true;
            label.Text = "one two three four five six seven eight nine ten";
            Assert.False(label.AutoSize);
            Assert.Equal(60, label.Width);
            Assert.True(label.Height > 2 * oneLine);
        });
    }
}
