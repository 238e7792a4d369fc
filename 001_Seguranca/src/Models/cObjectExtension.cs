/*
 * Builds a new T and copies each dictionary entry into the public property whose name equals the
 * key, using reflection.
 */
using System.Collections.Generic;

namespace Seguranca
{
    public static class ObjectExtensions
    {
        public static T ToObject<T>(this IDictionary<string, object> source) where T : class, new()
        {
            var someObject = new T();
            var someObjectType = someObject.GetType();

            foreach (var item in source)
            {
                // Each key must match a property name exactly, case included, or GetProperty
                // returns null and the call throws; a value of the wrong type makes SetValue
                // throw.
                someObjectType.GetProperty(item.Key).SetValue(someObject, item.Value, null);
            }

            return someObject;
        }
    }
}
