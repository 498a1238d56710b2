// Stand-in for the maker's framework (Tsg.Messaging), which cannot be had: written from its callers.
namespace Tsg.Messaging
{
    /// <summary>
    /// Enums of the messaging layer.
    /// </summary>
    public static class Enums
    {
        /// <summary>
        /// Kind of a message shown in an operator's log list.
        /// </summary>
        public enum GUILogType
        {
            Error
        }
    }
}
