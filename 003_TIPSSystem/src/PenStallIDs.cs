/*
 * Numbers the known pen stall kinds from 100 upward, with zero meaning Unknown.
 */
namespace TIPSSystem
{
    public enum PenStallIDs
    {
        Unknown = 0,

        HP_OEM_Plastic = 100,

        HP_Industrial = 101,

        HP_Low_Profile = 102,

        HP_All_Metal = 103,

        HP_Imager = 104,

        HP_Afterburner = 105 // G9491B
    }
}
