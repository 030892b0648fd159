/*
 * Converts between QKBaseClass objects and string-keyed dictionaries by reflection, matching
 * public property names to keys. Create builds an object from a dictionary and keeps that
 * dictionary in OriginalData, while ClassToDictionary goes the other way and leaves that property
 * out.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZALDATIA
{
    public static class QKClassHelp {
        public static System.Collections.Generic.Dictionary<String, object> ClassToDictionary<T>(T obj) where T :QKBaseClass
        { 
            Type type = obj.GetType();
            Dictionary<String, Object> _result = new Dictionary<string, object>();
            foreach(PropertyInfo p in type.GetProperties())
            {
                _result[p.Name] = p.GetValue(obj, null);
            }
            // Removed so the stored source dictionary does not end up nested inside the result.
            _result.Remove("OriginalData");
            return _result;
        }
        public static T Create<T>(System.Collections.Generic.Dictionary<string, object> data) where T : QKBaseClass
        {
            if (data == null) { return null; }
            Type type = typeof(T);
            T obj = Activator.CreateInstance<T>();
            obj.OriginalData = data;
            foreach (PropertyInfo p in type.GetProperties())
            {
                Object value;
                // Keys with no writable property of the same name are ignored; properties with no
                // matching key keep their default.
                if (p.CanWrite && data.TryGetValue(p.Name, out value))
                {
                    p.SetValue(obj, value, null);
                }
            }
            return obj;
        }

        public static T Create<T>(Object data) where T : QKBaseClass
        {
            // Null, an empty list and an empty dictionary all give null; a non-empty dictionary is
            // converted; any other value, a non-empty list included, throws.
            if (data == null || (data is List<object> && (data as List<object>).Count == 0) || (data is Dictionary<string, object> && (data as Dictionary<string, object>).Count == 0))
            {
                return null;
            }
            if (data is Dictionary<string, object>)
            {
                return Create<T>(data as Dictionary<string, object>);
            }
            throw new ArgumentException("data必须是Dictionary<string, object>");
        }
    }
}
