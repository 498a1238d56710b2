/*
 * Names three drive parameter kinds, with zero, the default enum value, meaning Unknown.
 */
namespace TIPSSystem.Configuration
{
    public enum DriveParametersType
    {
        Unknown = 0,

        Default = 1,

        Custom = 2
    }
}
