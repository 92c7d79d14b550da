/*
 * Maps each member of enum T to its display text, taken from its DescriptionAttribute or else its
 * field name, keyed by the member's value converted to int. Pairs turns the same data into a list
 * of (enum value, text) entries for EnumComboBox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace PointOfSales
{
    public class EnumMapper<T> : Dictionary<int, string> where T : struct, IConvertible // the description of each enum identifier of type T
    {
        List<KeyValuePair<T, string>> m_pairs;

        public EnumMapper()
        {
            Type myType = typeof(T);
            if (!myType.IsEnum) throw new InvalidOperationException("EnumMapper must by typed to an enum");

            // enumerate all fields
            foreach (var field in myType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var desc = AttributeHelpers.GetSingleAttribute<DescriptionAttribute>(field);
                T val = (T)field.GetValue(null);
                string dispText = (desc == null) ? field.Name : desc.Description;
                int valCode = Convert.ToInt32(val);
                // add to mapping...
                this[valCode] = dispText;
            }
        }

        public string this[T val]
        {
            get
            {
                // Throws KeyNotFoundException for a value that has no named member.
                return this[Convert.ToInt32(val)];
            }
        }

        public List<KeyValuePair<T,string>> Pairs
        {
            get
            {
                // The list is built once, on first read, in the dictionary's key order. Later
                // changes to the dictionary do not reach the list, and removals from the list do
                // not reach the dictionary.
                if (m_pairs == null)
                {
                    m_pairs = new List<KeyValuePair<T, string>>();
                    foreach (var key in this.Keys)
                    {
                        var value = (T)Enum.ToObject(typeof(T), key);
                        m_pairs.Add(new KeyValuePair<T, string>(value, this[key]));
                    }
                }
                return m_pairs;
            }
        }
    }
}
