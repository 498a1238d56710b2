// Stand-in for the maker's framework (Ips.Variables), which cannot be had: written from its callers.
namespace Ips.Variables
{
    /// <summary>
    /// A named job variable.
    /// </summary>
    public interface IVariable
    {
        string Name { get; }

        /// <summary>
        /// The value the job starts with.
        /// </summary>
        object ValueOnJobStart { get; }
    }
}
