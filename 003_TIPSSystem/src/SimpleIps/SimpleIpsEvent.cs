/*
 * Wraps a received SimpleIps command with the proxy it arrived through and the local time of
 * receipt, and answers it: SendMessageBack logs the outcome, raises an ErrorEvent for the line
 * when allowed, and always replies with a ResultCmd to the command's source.
 */
using System;
using TIPSSystem.Jobs;
using Tsg.Messaging;
using TIPSSystem.Hardware;
using TIPSSystem.Utilities;
using Tsg.Utilities;

namespace TIPSSystem.SimpleIps
{
    public class SimpleIpsEvent : ISender
    {
        // needed for responding
        public IIpsProxy Proxy { get; private set; }

        public ISimpleIpsCommand Message { get; private set; }
        public DateTime TimeStamp { get; private set; }

        public SimpleIpsEvent(ISimpleIpsCommand cmd, IIpsProxy proxy)
        {
            TimeStamp = DateTime.Now;
            this.Message = cmd;
            this.Proxy = proxy;
        }

        public void SendMessageBack(int lineIndex, bool success, ErrorType errorType, int code, string text)
        {
            // Error and InkError log at Error level, Warning and InkWarning at Warn, and any other
            // type is not logged.
            if ((errorType == ErrorType.Error) ||
                (errorType == ErrorType.InkError))
            {
                // Any error on the director will be a hard stop error on the controller
                Logger.AddLog(Tsg.Utilities.LogType.Error, "SimpleIps", ErrorAndWarningCodes.GetDescription2(errorType, (uint)code));
            }
            else if ((errorType == ErrorType.Warning) ||
                (errorType == ErrorType.InkWarning))
            {
                Logger.AddLog(Tsg.Utilities.LogType.Warn, "SimpleIps", ErrorAndWarningCodes.GetDescription2(errorType, (uint)code));
            }

            // lineIndex is zero-based; a value outside the controller list, for example -1, or
            // HideDDErrors being set, skips the ErrorEvent but not the reply.
            if (lineIndex >= 0 && lineIndex < TipsController.Current.LineControllers.Count &&
                !TipsController.Current.Configuration.HideDDErrors)
            {
                LineController ipsLineController = TipsController.Current.LineControllers[lineIndex];
                EventManager.FireEvent(Guid.Empty,
                                        new ErrorEvent(code, errorType, ipsLineController.Configuration.ShortName, ipsLineController.Configuration.Guid, false));
            }

            Proxy.SendMessage(this.Message.Source, new ResultCmd(success, errorType, code, text));
        }
    }
}
