// Stand-in for the maker's framework (Tsg.Discovery), which cannot be had: written from its callers.
namespace Tsg.Discovery
{
    /// <summary>
    /// Discovery message ids (as TipsDiscoveryHandler numbers them).
    /// </summary>
    public enum DiscoveryMessageType
    {
        GetLoadedJobsListResponse = 1006
    }
}
