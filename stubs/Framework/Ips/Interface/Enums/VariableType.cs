// Stand-in for the maker's framework (Ips.Interface.Enums), which cannot be had: written from its callers.
namespace Ips.Interface.Enums
{
    /// <summary>
    /// Kind of a job variable's value: Text and UInt32 are text, Bitmap is image bytes,
    /// BitmapDirect names an image, SubString takes part of another variable.
    /// </summary>
    public enum VariableType
    {
        Text,
        UInt32,
        Bitmap,
        BitmapDirect,
        SubString
    }
}
