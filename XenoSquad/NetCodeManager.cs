using System;
using System.Collections.Generic;
using System.Reflection;

namespace XenoSquad
{
    /// <summary>
    /// The registry of network message codes. A code travels as one byte and each handler switches
    /// on it, so no two codes of the registered code classes (NetCode, SquadNetCode, ...) may share
    /// a value. RegisterNetCodes reads the public byte constants of a code class and refuses the
    /// class when one of them takes a value that another name already holds.
    /// </summary>
    public static class NetCodeManager
    {
        private static readonly Dictionary<byte, string> _codes = new Dictionary<byte, string>();

        /// <summary>
        /// Registers the public byte constants of T. Registering the same class again changes
        /// nothing; on a clash nothing of T is registered and an InvalidOperationException names
        /// both codes.
        /// </summary>
        public static void RegisterNetCodes<T>()
        {
            Dictionary<byte, string> added = new Dictionary<byte, string>();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!field.IsLiteral || field.FieldType != typeof(byte))
                    continue;

                byte code = (byte)field.GetRawConstantValue();
                string name = typeof(T).Name + "." + field.Name;
                string holder;
                if ((_codes.TryGetValue(code, out holder) && holder != name) || added.TryGetValue(code, out holder))
                    throw new InvalidOperationException(string.Format("Net code {0} ({1}) is already taken by {2}.", code, name, holder));

                added[code] = name;
            }

            foreach (KeyValuePair<byte, string> pair in added)
                _codes[pair.Key] = pair.Value;
        }
    }
}
