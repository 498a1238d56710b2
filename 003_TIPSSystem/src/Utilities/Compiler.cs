/*
 * Declares an internal class with only an empty public constructor.
 */
using TIPSSystem.Jobs;
using TIPSSystem.Html;

namespace TIPSSystem.Utilities
{
    class Compiler
    {
        public Compiler()
        {
        }
    }
}
