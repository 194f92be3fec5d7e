using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Brareza.DotNetLib.Runtime.Serialization
{
    /// <summary>
    /// Binary serialization of objects to and from base64 text.
    /// </summary>
    public static class BinaryFormatterHelper
    {
        public static string SerializeBase64(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static object Deserialize(string base64, SerializationBinder binder = null)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64)))
            {
                return new BinaryFormatter { Binder = binder }.Deserialize(stream);
            }
        }
    }
}
