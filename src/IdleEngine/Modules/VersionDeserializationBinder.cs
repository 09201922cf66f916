using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Resolves serialized type names against the running assembly, so data written by another
    /// build of the game (with another assembly version) still reads back; other types are refused.
    /// </summary>
    public sealed class VersionDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only types of the game itself bind, to the current assembly. Any other name is
            // refused rather than left to the formatter's own lookup, so data from outside cannot
            // have the formatter build other types.
            Type type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName + ", " + Assembly.GetExecutingAssembly().FullName);
            if (type == null)
            {
                throw new SerializationException("Type not allowed: " + typeName);
            }
            return type;
        }
    }
}
