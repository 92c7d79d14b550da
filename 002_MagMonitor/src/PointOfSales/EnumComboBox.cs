/*
 * A drop-down list of an enum's values, each shown by the text EnumMapper gives it. Items are the
 * mapper's KeyValuePair<T, string> entries, so item index i and Pairs index i name the same value,
 * which EnumValue and RemoveValue rely on. The style, display member and auto-complete settings
 * are fixed in the constructor, and these properties and DataSource are re-declared read-only so
 * they cannot be set through this type. ReplacePlaceholder swaps a plain ComboBox placed on a form
 * for a new instance in the same spot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace PointOfSales
{
    public class EnumComboBox<T> : ComboBox where T: struct,IConvertible
    {
        EnumMapper<T> m_mapper;

        public EnumComboBox()
        {
            m_mapper = new EnumMapper<T>();
            base.DropDownStyle = ComboBoxStyle.DropDownList;
            // Gives the box its own binding context before it has a parent.
            base.BindingContext = new System.Windows.Forms.BindingContext();
            foreach (var pair in m_mapper.Pairs)
            {
                this.Items.Add(pair);
            }
            // Each item is a KeyValuePair, so showing its Value property displays the description
            // text.
            base.DisplayMember = "Value";
            base.AutoCompleteSource = AutoCompleteSource.ListItems;
            base.AutoCompleteMode = AutoCompleteMode.Append;
        }

        /// <summary>
        /// Chooses what ReplacePlaceholder copies: AllButEvents is 15, every flag but Events, and
        /// All sets all eight bits.
        /// </summary>
        [Flags]
        public enum Properties : byte
        {
            Anchor=1,
            Location=2,
            Size=4,
            TabIndex=8,
            Events=16,
            AllButEvents=(Anchor|Location|Size|TabIndex),
            All=0xff
        }

        /// <summary>
        /// Name is always copied, and the other settings follow props; for example, AllButEvents
        /// copies anchor, location, size and tab index but no handlers. The ref parameter re-points
        /// the caller's variable at the new box.
        /// </summary>
        public static EnumComboBox<T> ReplacePlaceholder(ref ComboBox cbo, Properties props = Properties.All)
        {
            var parent = cbo.Parent;

            var newCombo = new EnumComboBox<T>();
            TableLayoutPanel tbl = (parent as TableLayoutPanel);

            parent.SuspendLayout();

            newCombo.Name = cbo.Name;
            if ((props & Properties.Anchor) != 0)
                newCombo.Anchor = cbo.Anchor;
            if ((props & Properties.Location) != 0)
                newCombo.Location = cbo.Location;
            if ((props & Properties.Size) != 0)
                newCombo.Size = cbo.Size;
            if ((props & Properties.TabIndex) != 0)
                newCombo.TabIndex = cbo.TabIndex;
            
            if ((props & Properties.Events) != 0)
            {
                // Funky code to copy events
                var eventInfo = typeof(Component).GetField("events",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // Handlers kept in Component's private events list carry over because the new box
                // is given the same list object as the old one.
                var eventValue = eventInfo.GetValue(cbo);
                eventInfo.SetValue(newCombo, eventValue);
            }
            
            if (tbl != null)
            {
                // The cell and spans are read before Remove, since a removed control no longer has
                // a place in the table.
                var pos = tbl.GetPositionFromControl(cbo);
                var cspan = tbl.GetColumnSpan(cbo);
                var rspan = tbl.GetRowSpan(cbo);
                tbl.Controls.Remove(cbo);
                tbl.Controls.Add(newCombo, pos.Column, pos.Row);
                tbl.SetColumnSpan(newCombo, cspan);
                tbl.SetRowSpan(newCombo, rspan);
            }
            else
            {
                // Outside a table the new box is placed by its Location, which is copied only when
                // props includes Location.
                parent.Controls.Remove(cbo);
                parent.Controls.Add(newCombo);
            }
            parent.ResumeLayout();

            // due to using a by-reference object, will free the old reference and point at the new one.
            cbo = newCombo;
            return newCombo;
        }

        [System.ComponentModel.Browsable(false)]
        public new ComboBoxStyle DropDownStyle
        {
            get { return base.DropDownStyle; }
        }

        [System.ComponentModel.Browsable(false)]
        public new object DataSource
        {
            get { return base.DataSource; }
        }

        [System.ComponentModel.Browsable(false)]
        public new string DisplayMember
        {
            get { return base.DisplayMember; }
        }

        [System.ComponentModel.Browsable(false)]
        public new AutoCompleteMode AutoCompleteMode
        {
            get
            {
                return base.AutoCompleteMode;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public new AutoCompleteSource AutoCompleteSource
        {
            get
            {
                return base.AutoCompleteSource;
            }
        }

        public T? EnumValue
        {
            get
            {
                // SelectedItem holds a boxed KeyValuePair whose Key is the enum value; any other
                // item yields null.
                return (this.SelectedItem == null) ? null as T? : (this.SelectedItem as KeyValuePair<T, string>?)?.Key;
            }
            set
            {
                // Null clears the selection; a value not in the list throws
                // ArgumentOutOfRangeException.
                if (value == null)
                {
                    this.SelectedItem = null;
                    return;
                }

                var i = FindValueIndex(value.Value);
                if (i < 0)
                    throw new ArgumentOutOfRangeException();

                this.SelectedItem = m_mapper.Pairs[i];
            }
        }

        private int FindValueIndex(T val)
        {
            var pairs = m_mapper.Pairs;
            int count = pairs.Count;
            for (int i=0; i<count; i++)
            {
                // A linear search using Equals; it returns -1 when the value is absent.
                if (val.Equals(pairs[i].Key)) return i;
            }
            return -1;
        }

        public bool RemoveValue(T val)
        {
            var i = FindValueIndex(val);
            if (i < 0) return false;
            // Both lists lose the same index, which keeps items and Pairs aligned; the mapper's
            // dictionary still keeps the value.
            m_mapper.Pairs.RemoveAt(i);
            Items.RemoveAt(i);
            return true;
        }
    }


}
