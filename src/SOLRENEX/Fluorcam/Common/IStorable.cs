/*
 * Contract for objects that write themselves to a stream and read themselves back.
 */
using System.IO;

namespace SOLRENEX.Fluorcam.Common
{
    public interface IStorable
    {
        void SaveTo(Stream stream);
        void LoadFrom(Stream stream);
    }
}
