// Stand-in for the maker's framework (Ips.Interface.Enums), which cannot be had: written from its callers.
namespace Ips.Interface.Enums
{
    /// <summary>
    /// Where a job variable's value comes from: the job, or a director counter.
    /// </summary>
    public enum VariableScope
    {
        Job,
        Director
    }
}
