using System.ArrayExtensions;
using System.Collections.Generic;
using System.Reflection;

namespace System
{
    /// <summary>
    /// Deep copies for the undo stacks: a stored Part or Pose must not share arrays or objects
    /// with the live one, or later edits would change the stored state too.
    /// </summary>
    public static class ObjectExtensions
    {
        private static readonly MethodInfo clone_method = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

        public static T Copy<T>(this T original)
        {
            return (T)InternalCopy(original, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object InternalCopy(object original, IDictionary<object, object> visited)
        {
            if (original == null) return null;
            Type type = original.GetType();
            // Strings are immutable and primitives are copied by value, so both can be shared.
            if (type == typeof(string) || type.IsPrimitive) return original;
            // An object reached twice stays one object in the copy.
            if (visited.ContainsKey(original)) return visited[original];

            object clone = clone_method.Invoke(original, null);
            visited.Add(original, clone);
            if (type.IsArray)
            {
                Type element_type = type.GetElementType();
                if (element_type.IsPrimitive == false)
                {
                    Array array = (Array)clone;
                    if (array.Length > 0)
                    {
                        ArrayTraverse walker = new ArrayTraverse(array);
                        do
                        {
                            array.SetValue(InternalCopy(array.GetValue(walker.Position), visited), walker.Position);
                        } while (walker.Step() == true);
                    }
                }
            }
            CopyFields(original, clone, visited, type);
            return clone;
        }

        private static void CopyFields(object original, object clone, IDictionary<object, object> visited, Type type)
        {
            do
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType.IsPrimitive) continue;
                    field.SetValue(clone, InternalCopy(field.GetValue(original), visited));
                }
                type = type.BaseType;
            } while (type != null);
        }
    }
}
