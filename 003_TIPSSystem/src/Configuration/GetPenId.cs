/*
 * Two small data carriers: GetPenIds holds the Guid a pen-id request is for, and GetPenIdsResult
 * returns that Guid with an error flag.
 */
using System;

namespace TIPSSystem.Configuration
{
    public class GetPenIds
    {
        public Guid Guid { get; set; }
        public GetPenIds(Guid guid)
        {
            this.Guid = guid;
        }
    }

    public class GetPenIdsResult
    {
        public Guid Guid { get; set; }
        public bool Error { get; set; }

        public GetPenIdsResult(Guid guid, bool error)
        {
            this.Guid = guid;
            this.Error = error;
        }
    }
}
