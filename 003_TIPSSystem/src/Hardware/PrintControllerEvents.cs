using System;
using System.Collections.Generic;
using V4Communications.V4Messages;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Asks the print controller (or every print controller of the line) with this Guid to send
    /// its hardware configuration.
    /// </summary>
    public class SendHardwareConfigurationEvent
    {
        public Guid Id { get; private set; }

        public SendHardwareConfigurationEvent(Guid id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Asks the print controller (or every print controller of the line) with this Guid to send
    /// its logging request.
    /// </summary>
    public class SendLoggingInformationEvent
    {
        public Guid Id { get; private set; }

        public SendLoggingInformationEvent(Guid id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Asks the print controller with this Guid to send its pens' sensor offset shifts.
    /// </summary>
    public class AdjustPenOffsetEvent
    {
        public Guid Id { get; private set; }

        public AdjustPenOffsetEvent(Guid id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Tells the print controller with this Guid that its I/O configuration changed.
    /// </summary>
    public class IOConfigurationChangedEvent
    {
        public Guid Id { get; private set; }

        public IOConfigurationChangedEvent(Guid id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// A message for the operator.
    /// </summary>
    public class AlertPopupEvent
    {
        public string Title { get; private set; }
        public string Message { get; private set; }

        public AlertPopupEvent(string title, string message)
        {
            Title = title;
            Message = message;
        }
    }

    /// <summary>
    /// An image preview sent by the print controller with this number.
    /// </summary>
    public class ImagePreviewDataEvent
    {
        public ImagePreviewData Data { get; private set; }
        public int PrintControllerNumber { get; private set; }

        public ImagePreviewDataEvent(ImagePreviewData data, int printControllerNumber)
        {
            Data = data;
            PrintControllerNumber = printControllerNumber;
        }
    }

    /// <summary>
    /// A print controller finished purging its pens.
    /// </summary>
    public class PurgeDoneEvent
    {
        public PurgeDone PurgeDone { get; private set; }
        public PrintController PrintController { get; private set; }

        public PurgeDoneEvent(PurgeDone purgeDone, PrintController printController)
        {
            PurgeDone = purgeDone;
            PrintController = printController;
        }
    }

    /// <summary>
    /// The input and output levels of a print controller, keyed by their 1-based numbers.
    /// </summary>
    public class PrintControllerIOStatesEvent
    {
        private Dictionary<int, bool> m_inputs = new Dictionary<int, bool>();
        private Dictionary<int, bool> m_outputs = new Dictionary<int, bool>();

        public Guid Id { get; private set; }

        public Dictionary<int, bool> Inputs
        {
            get { return m_inputs; }
        }

        public Dictionary<int, bool> Outputs
        {
            get { return m_outputs; }
        }

        public PrintControllerIOStatesEvent(Guid id)
        {
            Id = id;
        }

        public void AddInputValue(int inputNumber, bool value)
        {
            m_inputs[inputNumber] = value;
        }

        public void AddOutputValue(int outputNumber, bool value)
        {
            m_outputs[outputNumber] = value;
        }
    }

    /// <summary>
    /// The print jobs stored on a print controller.
    /// </summary>
    public class PrintJobsListEvent
    {
        /// <summary>
        /// One stored print job.
        /// </summary>
        public class PrintJobInfo
        {
            public string FileName { get; private set; }
            public uint FileSize { get; private set; }
            public string PrintJobName { get; private set; }

            public PrintJobInfo(string fileName, uint fileSize, string printJobName)
            {
                FileName = fileName;
                FileSize = fileSize;
                PrintJobName = printJobName;
            }
        }

        public List<PrintJobInfo> Jobs { get; private set; }

        public PrintJobsListEvent(List<PrintJobInfo> jobs)
        {
            Jobs = jobs;
        }
    }
}
