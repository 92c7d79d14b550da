using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PointOfSales
{
    public static class ComboBoxMgr
    {

        /// <summary>
        /// Sets a ComboBox as an auto-suggest object filled with items from a datasource
        /// </summary>
        /// <param name="cbo">The combo box to set up as an auto-suggest</param>
        /// <param name="dataSrc">The object to data-bind to, normally a query</param>
        /// <param name="member">The object's member to look up in the data</param>
        public static void SetupAutoSuggest(ComboBox cbo, object dataSrc, string member)
        {
            // Old TextChanged handler is removed first so a repeat call never attaches it twice.
            if (cbo == null) throw new ArgumentNullException("cbo");
            Mgr.Detach(cbo);

            cbo.DataSource = dataSrc;
            if (dataSrc != null)
            {
                cbo.DisplayMember = member;
                // Binding selects the first item by default; clearing it leaves the box empty
                // until the user types.
                cbo.SelectedIndex = -1;

                Mgr.Attach(cbo);

                // Autocomplete uses the bound list items, so it only works while a data source is
                // set.
                cbo.AutoCompleteSource = AutoCompleteSource.ListItems;
                cbo.AutoCompleteMode = AutoCompleteMode.Append;
            }
        }

        public static void RemoveAutoSuggest(ComboBox cbo)
        {
            if (cbo == null) throw new ArgumentNullException("cbo");
            Mgr.Detach(cbo);
            cbo.DataSource = null;
            cbo.AutoCompleteMode = AutoCompleteMode.None;
        }

        public static void RefreshDataSource(ComboBox cbo, object dataSrc)
        {
            var memberName = cbo.DisplayMember;
            // Setting null first forces the list to rebind even when the same source object is
            // passed again.
            cbo.DataSource = null;
            cbo.DataSource = dataSrc;
            // Assigning DataSource can reset DisplayMember, so the saved name is put back
            // afterwards.
            cbo.DisplayMember = memberName;
            cbo.SelectedIndex = -1;
        }

        public static void AdjustDropDownWidth(ComboBox cbo)
        {
            // Never narrower than the box itself; it only grows to fit the widest item.
            int newWidth = cbo.Width;
            foreach (var item in cbo.Items)
            {
                var text = cbo.GetItemText(item);
                var size = TextRenderer.MeasureText(text, cbo.Font);
                if (size.Width > newWidth)
                    newWidth = size.Width;
            }
            // account for scrollbar
            if (cbo.Items.Count > cbo.MaxDropDownItems)
                newWidth += SystemInformation.VerticalScrollBarWidth;

            cbo.DropDownWidth = newWidth;
        }

        public static void SetupPrinters(ComboBox cbo, bool setToDefault = true)
        {
            var prnList = new List<string>();
            var settings = new System.Drawing.Printing.PrinterSettings();
            foreach (string p in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
            {
                prnList.Add(p);
            }

            // Only detaches; printer lists get no text-matching handler.
            Mgr.Detach(cbo);
            cbo.DataSource = prnList;
            // A new PrinterSettings points at the default printer, so its name is what gets
            // selected.
            if (setToDefault && settings.IsDefaultPrinter)
                cbo.Text = settings.PrinterName;
            else
                cbo.SelectedIndex = -1;

            AdjustDropDownWidth(cbo);
        }

        static class Mgr
        {
            public static void Attach(ComboBox cbo)
            {
                // Only editable drop-downs get the handler; DropDownList already limits text to
                // list items.
                if (cbo.DropDownStyle == ComboBoxStyle.DropDown)
                    cbo.TextChanged += Cbo_TextChanged;
            }

            public static void Detach(ComboBox cbo)
            {
                cbo.TextChanged -= Cbo_TextChanged;
            }


            static void Cbo_TextChanged(object sender, EventArgs e)
            {
                var cbo = ((ComboBox)sender);
                var max = cbo.Items.Count;
                var str = cbo.Text;

                // Returns early when the text already matches the selection, which also stops the
                // loop the SelectedIndex change below would cause.
                if ((cbo.SelectedIndex >= 0) && cbo.GetItemText(cbo.SelectedItem).Equals(str, StringComparison.CurrentCultureIgnoreCase))
                    return;

                for (int i = 0; i < max; i++)
                {
                    var text = cbo.GetItemText(cbo.Items[i]);
                    // Case is ignored under the current culture, so typing "abc" selects an item
                    // "ABC".
                    if (text.Equals(str, StringComparison.CurrentCultureIgnoreCase))
                    {
                        cbo.SelectedIndex = i;
                        return;
                    }
                }
                // Text that matches no item clears the selection so SelectedItem does not keep a
                // stale entry. Under Mono a bound list first moves to its first item, so it is
                // cleared again.
                while (cbo.SelectedIndex != -1)
                    cbo.SelectedIndex = -1;
            }
        }
    }
}
