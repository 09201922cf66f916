using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Resolves serialized type names against the running assembly, so data written by another
    /// build of the game (with another assembly version) still reads back.
    /// </summary>
    public sealed class VersionDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (string.IsNullOrEmpty(assemblyName) || string.IsNullOrEmpty(typeName))
            {
                return null;
            }
            // Types of the game itself bind to the current assembly; anything else (system types)
            // is found by name, or left to the formatter's own lookup.
            return Type.GetType(typeName + ", " + Assembly.GetExecutingAssembly().FullName) ?? Type.GetType(typeName);
        }
    }
}
