/*
 * Converts objects to Base64 text through one shared static BinaryFormatter and back.
 * Deserialization assigns a VersionDeserializationBinder right before reading, so type lookup goes
 * through that binder. Serialization assigns the binder only after writing, so it affects later
 * calls rather than the current one.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace IdleEngine.Modules
{
    public class Serializer
    {
        public static string SerializeObject(object obj)
        {
            MemoryStream memStream = new MemoryStream();
            Serializer.BinaryFormatter.Serialize(memStream, obj);
            Serializer.BinaryFormatter.Binder = new VersionDeserializationBinder();
            return Convert.ToBase64String(memStream.ToArray());
        }

        public static object DeserializeObject(string obj)
        {
            MemoryStream memStream = new MemoryStream(Convert.FromBase64String(obj));
            Serializer.BinaryFormatter.Binder = new VersionDeserializationBinder();
            return Serializer.BinaryFormatter.Deserialize(memStream);
        }

        /// <summary>
        /// One formatter instance, binder included, is shared by every call.
        /// </summary>
        public static BinaryFormatter BinaryFormatter = new BinaryFormatter();
    }
}
