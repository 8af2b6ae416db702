/*
 * Deep-copies an object by serializing it with BinaryFormatter into memory and deserializing it,
 * so every object in the graph must be serializable.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace SOLRENEX.Fluorcam.Common
{
    public static class OtherExtensions
    {
        public static T DeepClone<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }
    }
}
