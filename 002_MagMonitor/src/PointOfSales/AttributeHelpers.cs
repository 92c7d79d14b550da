/*
 * Reads custom attributes of a given type from a member or an object, optionally filtered by a
 * predicate. Every public method goes through GetAttrs, so they all share its rule on what obj may
 * be.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace PointOfSales
{
    public static class AttributeHelpers
    {
        // Helpers for getting attributes...
        public static T GetSingleAttribute<T>(object obj, Predicate<T> match = null, bool inherit = false) where T : Attribute
        {
            // Returns null when nothing matches; otherwise returns the first element of the array.
            var attrs = (match != null) ? GetAllAttributes<T>(obj, match, inherit) : GetAllAttributes<T>(obj, inherit);
            return (attrs.Length == 0) ? null : attrs[0];
        }
        private static T[] GetAttrs<T>(object obj, bool inherit) where T : Attribute
        {
            T[] attrs = null;
            // A FieldInfo, PropertyInfo or Type is a MemberInfo and is read directly; any other
            // object is read through its runtime type. A null obj reaches obj.GetType() and throws
            // NullReferenceException.
            if (obj is MemberInfo)
            {
                attrs = (T[])Attribute.GetCustomAttributes((MemberInfo)obj, typeof(T), inherit);
            }
            else
            {
                Type type = (obj as Type) ?? obj.GetType();
                attrs = (T[])type.GetCustomAttributes(typeof(T), inherit);
            }
            return attrs;
        }

        public static T[] GetAllAttributes<T>(object obj, Predicate<T> match, bool inherit = false) where T : Attribute
        {
            List<T> result = new List<T>();
            foreach (var attr in GetAttrs<T>(obj, inherit))
            {
                // GetSingleAttribute and HasAttribute call this overload only when match is
                // non-null.
                if (match(attr))
                    result.Add(attr);
            }
            return result.ToArray();
        }

        public static T[] GetAllAttributes<T>(object obj, bool inherit = false) where T : Attribute
        {
            return GetAttrs<T>(obj, inherit);
        }

        public static bool HasAttribute<T>(object obj, Predicate<T> match = null, bool inherit = false) where T : Attribute
        {
            var attrs = (match != null) ? GetAllAttributes<T>(obj, match, inherit) : GetAllAttributes<T>(obj, inherit);
            return (attrs.Length != 0);
        }
    }
}
