// Stand-in for the Boo language runtime: Boo.Lang.Hash and the RuntimeServices helpers the decompiled scripts call.
using System;
using System.Collections;
using System.Globalization;

namespace Boo.Lang
{
    public class Hash : Hashtable
    {
        public Hash() { }
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        // Returns the value itself when it already is of the type, converts plain values (numbers, strings), else throws.
        public static object Coerce(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value)) return value;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(toType))
                return Convert.ChangeType(value, toType, CultureInfo.InvariantCulture);
            throw new InvalidCastException("Cannot coerce " + value.GetType() + " to " + toType);
        }

        // Boo truth: null, false, zero, "" and a destroyed engine object are false.
        public static bool ToBool(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                case string s: return s.Length > 0;
                case UnityEngine.Object o: return o != null;
                case IConvertible c: return c.ToDouble(CultureInfo.InvariantCulture) != 0;
                default: return true;
            }
        }

        public static int UnboxInt32(object value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

    }
}
