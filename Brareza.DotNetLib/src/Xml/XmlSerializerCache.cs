using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace Brareza.DotNetLib.Xml
{
    /// <summary>
    /// One XmlSerializer per type, made on first use (making one generates code, so it is costly).
    /// </summary>
    public static class XmlSerializerCache
    {
        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static XmlSerializer Take(Type type)
        {
            return Serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }
    }
}
