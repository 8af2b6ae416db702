/*
 * Writes and reads IStorable objects as a zero-terminated class ID followed by the object's own
 * data. The ID comes from the NameID attribute on the object's class; ReadObject turns it back
 * into an instance through ClassFactory, so the ID must be registered there, while LoadFromFile
 * instead checks it against the object it is given.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

using SOLRENEX.Utils.Extensions;

namespace SOLRENEX.Fluorcam.Common
{
    public class NameIDAttribute : Attribute
    {
        public string ID { get; set; }

        public NameIDAttribute()
        {
            // empty
        }
    }

    /// <summary>
    /// Loads and saves nothing, so a stored Data object is only its ID.
    /// </summary>
    [NameID(ID = "TData")]
    class Data : IStorable
    {
        public void LoadFrom(Stream stream)
        {
            // empty
        }

        public void SaveTo(Stream stream)
        {
            // empty
        }
    }

    public static class StreamExtension
    {
        public static T ReadObject<T>(this Stream stream) where T : IStorable
        {
            // leaveOpen true leaves the stream usable by LoadFrom and the caller.
            using (var r = new BinaryReader(stream, Encoding.UTF8, true))
            {
                var classID = r.ReadCString();
                var obj = ClassFactory.Create<T>(classID);
                obj.LoadFrom(r.BaseStream);
                return (obj);
            }
        }

        public static void WriteObject<T>(this Stream stream, T obj) where T : IStorable
        {
            using (var w = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // The runtime type, not T, supplies the ID, and it must carry NameIDAttribute.
                var id = obj.GetType().GetCustomAttribute<NameIDAttribute>().ID;
                w.WriteCString(id);
                obj.SaveTo(stream);
            }
        }

    }

    public static class StorableExtension
    {
        public static void LoadFromFile(this IStorable obj, string name)
        {
            if (!File.Exists(name))
            {
                throw new Exception(string.Format("File {0} does not exist", name));
            }
            using (Stream s = File.Open(name, FileMode.Open))
            {
                using (BinaryReader r = new BinaryReader(s, Encoding.UTF8, true))
                {
                    var fileID = r.ReadCString();
                    var classID = obj.GetType().GetCustomAttribute<NameIDAttribute>().ID;
                    // A mismatch is reported with the expected ID and the one found.
                    if (classID != fileID)
                    {
                        throw new Exception(string.Format("Expect {0} got {1}", classID, fileID));
                    }
                    // The stream is now just past the terminator, where the object data starts.
                    obj.LoadFrom(s);
                }
            }
        }

        public static void SaveToFile(this IStorable obj, string name)
        {
            // FileMode.Create replaces any existing file.
            using (Stream s = File.Open(name, FileMode.Create))
            {
                s.WriteObject<IStorable>(obj);
            }
        }
    }
}
