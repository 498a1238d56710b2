/*
 * Contract for error objects that can render a short string.
 */
using Tsg.IO;

namespace V4Communications
{
    public interface IErrorReport
    {
        string ToShortString();
    }
}
