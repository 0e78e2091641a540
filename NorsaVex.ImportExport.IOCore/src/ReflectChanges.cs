/*
 * Compares two objects field by field through reflection and reports whether they differ, along
 * with readable lines describing each difference. Only the fields of the first object's runtime
 * type are walked, and each one is read by name on both objects through FieldObserver. Nested
 * class fields and reference-type array elements are compared by a new ReflectChanges on that
 * pair, so deep differences surface under the enclosing field name with indented child lines.
 * ExportClient.Equals treats two objects as equal when HasChanged returns false.
 */
using System;
using System.Collections;
using System.Reflection;
using log4net;
using System.Diagnostics;

namespace NorsaVex.ImportExport.IOCore
{
    public class ReflectChanges
    {
        private static readonly ILog log = LogManager.GetLogger("ReflectChanges");

        private object one;
        private object two;
        private FieldInfo[] fields;

        public ReflectChanges(object one, object two)
        {
            this.one = one;
            this.two = two;

            // Taken from the first object's type only. The second object is read by the same
            // names, and on a reference-type object a field it lacks reads as null.
            fields = one.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public bool HasChanged(out string[] changedFields)
        {
            bool changed = false;
            ArrayList changeslist = new ArrayList();

            // A string is compared as a whole by its text; the entry lists the second value before
            // the first.
            if (one.GetType() == typeof(string))
            {
                if (!one.ToString().Equals(two.ToString()))
                {
                    changed = true;
                    changeslist.Add(string.Format("{0}: {1} <-> {2}", "string", two.ToString(), one.ToString()));
                }
            }
            else
            {
                foreach (FieldInfo f in fields)
                {
                    // double check for attributes
                    bool skipthis = false;

                    // A field marked with ReflectIgnoreAttribute is left out of the comparison
                    // even when its values differ.
                    object[] attrs = f.GetCustomAttributes(true);
                    if (attrs.Length > 0)
                    {
                        foreach (object attr in f.GetCustomAttributes(true))
                        {
                            if (attr is ReflectIgnoreAttribute)
                                skipthis = true;
                        }
                    }

                    if (skipthis)
                        continue;

                    // Each observer looks the field up by name on its own object, so the second
                    // object may be of a different type.
                    FieldObserver obs1 = new FieldObserver(one, f.Name);
                    FieldObserver obs2 = new FieldObserver(two, f.Name);

                    // When both values are present, value-type fields use Equals, arrays are
                    // compared element by element, other class fields recurse, and anything else,
                    // such as an interface-typed field, uses Equals.
                    if (obs1.Value != null && obs2.Value != null)
                    {
                        if (f.FieldType.IsValueType)
                        {
                            if (!obs2.Value.Equals(obs1.Value))
                            {
                                changed = true;
                                changeslist.Add(string.Format("{0}: {1} <-> {2}", f.Name, two.ToString(), one.ToString()));
                            }
                        }
                        else if (f.FieldType.IsClass)
                        {
                            if (f.FieldType.IsArray)
                            {
                                if (f.FieldType == typeof(string))
                                {
                                    if (!obs1.Value.Equals(obs2.Value))
                                    {
                                        changed = true;
                                        changeslist.Add(string.Format("{0}: {1} <-> {2}", f.Name, obs1.Value.ToString(), obs2.Value.ToString()));
                                    }
                                }
                                else
                                {
                                    Array a1 = obs1.Value as Array;
                                    Array a2 = obs2.Value as Array;

                                    // Arrays of different lengths count as changed and report only
                                    // the field name. Equal lengths are compared position by
                                    // position, so the same elements in another order also count
                                    // as changed.
                                    if (a1.Length == a2.Length)
                                    {
                                        for (int i = 0; i < a1.Length; i++)
                                        {
                                            var v1 = a1.GetValue(i);
                                            var v2 = a2.GetValue(i);

                                            if (v1 != null && v2 != null)
                                            {
                                                // A reference-type element is compared by recursing
                                                // into it, and a boxed value element by Equals.
                                                // Example: an int[] field named Values holding {1,2}
                                                // against {1,3} adds "Values(1)".
                                                if (!v1.GetType().IsValueType)
                                                {
                                                    string[] chfields;
                                                    ReflectChanges r = new ReflectChanges(a1.GetValue(i), a2.GetValue(i));
                                                    bool ch = r.HasChanged(out chfields);

                                                    // The child's differences are logged at debug level
                                                    // whether or not they end up in this result.
                                                    if (chfields != null)
                                                    {
                                                        foreach (string str in chfields)
                                                            log.Debug(str);
                                                    }

                                                    if (ch)
                                                    {
                                                        changed = true;
                                                        changeslist.Add(f.Name + "(" + i + ")");
                                                        foreach (string str in chfields)
                                                            changeslist.Add("  --> " + str);
                                                    }
                                                }
                                                else if (!v1.Equals(v2))
                                                {
                                                    changed = true;
                                                    changeslist.Add(f.Name + "(" + i + ")");
                                                }
                                            }
                                            else if (v1 != null || v2 != null)
                                            {
                                                changed = true;
                                                changeslist.Add(f.Name);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        changed = true;
                                        changeslist.Add(f.Name);
                                    }
                                }
                            }
                            else
                            {
                                // Generic class fields such as List<T> or Dictionary<K,V> are not
                                // compared at all.
                                if (!f.FieldType.IsGenericType)
                                {
                                    ReflectChanges r = new ReflectChanges(obs1.Value, obs2.Value);
                                    string[] chfields;
                                    bool ch = r.HasChanged(out chfields);

                                    if (chfields != null)
                                    {
                                        foreach (string str in chfields)
                                            log.Debug(str);
                                    }

                                    if (ch)
                                    {
                                        changed = true;
                                        changeslist.Add(f.Name);
                                        foreach (string str in chfields)
                                            changeslist.Add("  --> " + str);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (!obs1.Value.Equals(obs2.Value))
                            {
                                changed = true;
                                changeslist.Add(string.Format("{0}: {1} <-> {2}", f.Name, obs1.Value.ToString(), obs2.Value.ToString()));
                            }
                        }
                    }
                    else if (obs1.Value != null)
                    {
                        if (!IsEmpty(obs1.Value))
                        {
                            changed = true;
                            changeslist.Add(string.Format("{0}: {1} <-> {2}", f.Name, obs1.Value.ToString(), "null"));
                        }
                    }
                    else if (obs2.Value != null)
                    {
                        if (!IsEmpty(obs2.Value))
                        {
                            changed = true;
                            changeslist.Add(string.Format("{0}: {1} <-> {2}", f.Name, "null", obs2.Value.ToString()));
                        }
                    }
                }
            }
            // Each entry is one line of text; nested differences follow their parent entry with an
            // arrow prefix.
            changedFields = (string[])changeslist.ToArray(typeof(string));
            return changed;
        }

        /// <summary>
        /// Null, the empty string and a zero-length array are empty. For any other object, its
        /// fields are walked in the order GetFields returns them, and the first field that is not
        /// an array decides. A non-string class field recurses into its value, a string or
        /// value-type field makes the object non-empty, and an interface-typed field makes it
        /// empty. An array field ends the walk only when it holds a non-empty element. An object
        /// with no fields, or only arrays of empty elements, is empty.
        /// </summary>
        private bool IsEmpty(object obj)
        {
            if (obj == null || obj is string && (string)obj == string.Empty)
                return true;

            if (obj is Array)
            {
                return (obj as Array).Length == 0;
            }

            FieldInfo[] fs = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo field in fs)
            {
                FieldObserver newobj = new FieldObserver(obj, field.Name);

                if (field.FieldType.IsClass && !field.FieldType.IsArray && !(field.FieldType == typeof(string)))
                {
                    return IsEmpty(newobj.Value);
                }
                else if (field.FieldType.IsClass && field.FieldType.IsArray)
                {
                    Array temp = newobj.Value as Array;

                    if (temp != null && temp.Length > 0)
                    {
                        for (int i = 0; i < temp.Length; i++)
                        {
                            if (!IsEmpty(temp.GetValue(i)))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    if (field.FieldType == typeof(string))
                        return (obj as string) == string.Empty;
                    else
                        return !field.FieldType.IsValueType;
                }
            }

            return true;
        }
    }
}
