/*
 * Wraps a command received from a client together with the proxy it came through and the time it
 * arrived. Handlers use it to report a result back to that same sender.
 */
using System;
using Tsg.Utilities;

using TIPSSystem.Utilities;
using TIPSSystem.Hardware;

namespace TIPSSystem.DynamicData
{
    public class ddEvent : ISender
    {
        public IDDProxy Proxy { get; private set; }
        public IddCommand Message{get;private set;}
        public DateTime TimeStamp{get;private set;}

        public ddEvent(IddCommand cmd, IDDProxy proxy)
        {
            this.TimeStamp = DateTime.Now;
            this.Message = cmd;
            this.Proxy = proxy;
        }

        // ISender:
        public void SendMessageBack(int lineIndex, bool success, ErrorType errorType, int code, string text)
        {
            // Error and InkError are logged as errors, Warning and InkWarning as warnings, and
            // other types are not logged. An ErrorEvent is raised unless HideDDErrors is set. A
            // reply goes out only on failure: ImagerError for the error types and ImagerWarning
            // for all others, so success sends nothing back.
            if (errorType == ErrorType.Error || errorType == ErrorType.InkError)
            {
                Logger.AddLog(LogType.Error, "DD", ErrorAndWarningCodes.GetDescription2(errorType, (uint)code), new object[] { });
            }
            else if (errorType == ErrorType.Warning || errorType == ErrorType.InkWarning)
            {
                Logger.AddLog(LogType.Warning, "DD", ErrorAndWarningCodes.GetDescription2(errorType, (uint)code), new object[] { });
            }

            LineController lc = TipsController.Current.LineControllers[lineIndex];
            if (!TipsController.Current.Configuration.HideDDErrors)
            {
                Tsg.Messaging.EventManager.FireEvent(System.Guid.Empty,
                        new ErrorEvent(code, errorType, lc.Configuration.ShortName, lc.Configuration.Guid, false));
            }

            if (!success)
            {
                if (errorType == ErrorType.Error || errorType == ErrorType.InkError)
                {
                    Proxy.SendMessage(new ImagerError((uint)code));
                }
                else
                {
                    Proxy.SendMessage(new ImagerWarning((uint)code));
                }
            }
        }
    }
}
