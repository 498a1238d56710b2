// Stand-in for the maker's framework (Tsg.Resources), which cannot be had: written from its callers.
namespace Tsg.Resources
{
    /// <summary>
    /// Maps the language names of the configuration to culture names.
    /// </summary>
    public static class Localizer
    {
        /// <summary>
        /// "Chinese (Simplified)" gives zh-CN; any other name gives en-US.
        /// </summary>
        public static string GetLanguageCode(string language)
        {
            return language == "Chinese (Simplified)" ? "zh-CN" : "en-US";
        }
    }
}
