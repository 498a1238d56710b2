/*
 * Shared constants: a timestamp format string, its character length, and two text-length limits.
 */
namespace V4Communications
{
  public class Defines
  {
    // Various defines
    public static readonly int DateTimeLength = "yyyy-MM-ddTHH:mm:ss.fffffff Z".Length;
    public const int NameLen = 64;
    public const int LongTextLen = 512;
    public const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffffff Z";
  }
}
