using System;
using TIPSSystem.Hardware;

namespace TIPSSystem.Utilities
{
    /// <summary>
    /// Asks the print controllers of a line to set one stack light (and the outputs tied to it).
    /// ErrorType tells what the light shows; Unknown when not given.
    /// </summary>
    public class StackLightControlEvent
    {
        public Guid LineId { get; private set; }
        public StackLightOutput OutputSelect { get; private set; }
        public StackLightState RequestedState { get; private set; }
        public ErrorType ErrorType { get; private set; }

        public StackLightControlEvent(Guid lineId, StackLightOutput outputSelect, StackLightState requestedState)
            : this(lineId, outputSelect, requestedState, ErrorType.Unknown)
        {
        }

        public StackLightControlEvent(Guid lineId, StackLightOutput outputSelect, StackLightState requestedState, ErrorType errorType)
        {
            LineId = lineId;
            OutputSelect = outputSelect;
            RequestedState = requestedState;
            ErrorType = errorType;
        }
    }
}
