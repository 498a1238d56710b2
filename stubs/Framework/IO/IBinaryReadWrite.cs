// Stand-in for the maker's framework (Tsg.IO), which cannot be had: written from its callers.
namespace Tsg.IO
{
    /// <summary>
    /// An object that reads and writes itself in a binary layout.
    /// </summary>
    public interface IBinaryReadWrite
    {
        void Read(TsgBinaryReader reader);
        void Write(TsgBinaryWriter writer);
    }
}
