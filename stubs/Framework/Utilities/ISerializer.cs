// Stand-in for the maker's framework (Tsg.Utilities), which cannot be had: written from its callers.
namespace Tsg.Utilities
{
    /// <summary>
    /// An object that writes and reads its own keys through a Serializer, at the position the
    /// Serializer is in.
    /// </summary>
    public interface ISerializer
    {
        void Save(Serializer serializer);
        void Load(Serializer serializer);
    }
}
