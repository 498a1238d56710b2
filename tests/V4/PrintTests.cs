using System;
using System.IO;
using System.Linq;
using ImagerStandIn;
using V4Communications;
using V4Communications.V4Messages;
using Xunit;

namespace Tests.V4
{
    /// <summary>
    /// V2: configure and print, embedded database, print jobs, purge and diagnostics.
    /// </summary>
    [Collection("ImagerStandIn")]
    public class PrintTests
    {
        /// <summary>
        /// The engine and the imager share this number in every test here. The other classes in
        /// this collection use 11, 13 and 14.
        /// </summary>
        private const int NUMBER = 12;

        /// <summary>
        /// Starts the engine and returns after power-up, with that log already disposed. Callers
        /// must Disconnect.
        /// </summary>
        private static Imager Connect(PrintEngine engine)
        {
            engine.Start();
            Imager imager = new Imager("V2", NUMBER);
            imager.KeepAlivePeriod = 100;
            using (var powerUp = new EventLog<Imager.PowerUpEvent>(imager.Id))
            {
                Assert.True(imager.Connect("127.0.0.1", true));
                powerUp.Next();
            }
            return imager;
        }

        [Fact]
        public void ConfigureStartEnableRecordAndStop()
        {
            using (PrintEngine engine = new PrintEngine(NUMBER, 5060526))
            {
                engine.PagePeriod = 50;
                Imager imager = Connect(engine);
                using (var jobsList = new EventLog<Imager.ImagerPrintJobsListEvent>(imager.Id))
                using (var ready = new EventLog<Imager.ReadyToPrintEvent>(imager.Id))
                using (var pages = new EventLog<Imager.RasterBufferReadyForDataEvent>(imager.Id))
                using (var status = new EventLog<Imager.ImagerStatusEvent>(imager.Id))
                using (var recordCount = new EventLog<Imager.ImagerRecordCountEvent>(imager.Id))
                {
                    SetPenConfiguration pen = new SetPenConfiguration();
                    // A non-default pen ID makes the copy the engine received identifiable below.
                    pen.penId = (byte)'A';
                    imager.SendPenConfiguration(pen);
                    imager.SendGenerateStitchingTable(new StitchTableParams());
                    imager.SendImagerConfigurationTips(new ImagerConfigurationTips());
                    imager.SendCommunicationsConfiguration(new PortConfiguration());
                    // One command is in flight at a time, so this answer comes only after the
                    // configuration was acked.
                    imager.SendListPrintJobs();
                    jobsList.Next();
                    // Single also proves the pen configuration was sent exactly once.
                    Assert.Equal((byte)'A', engine.ReadReceived<SetPenConfiguration>(MessageID.SET_PEN_CONFIGURATION).Single().penId);
                    Assert.Single(engine.ReadReceived<ImagerConfigurationTips>(MessageID.IMAGER_CONFIGURATION_TIPS));
                    Assert.Contains(engine.Received, m => m.Key == MessageID.GENERATE_STITCHING_TABLE);
                    Assert.Contains(engine.Received, m => m.Key == MessageID.LOAD_COMMUNICATIONS_CONFIG);

                    imager.SendStartPrintWithFilename("Job1.ijs");
                    ready.Next();
                    // The job name given to StartPrint must come back in the ReadyToPrint status.
                    Assert.Equal("Job1.ijs", status.Next(e => e.Status.State == ImagerState.ReadyToPrint).Status.JobName);
                    imager.SendEnablePrinting();
                    // Once printing is enabled, pages arrive numbered from 1 without further
                    // records.
                    for (uint page = 1; page <= 3; page++)
                    {
                        Imager.RasterBufferReadyForDataEvent printed = pages.Next();
                        Assert.True(printed.PagePrinted);
                        Assert.Equal(page, printed.PageNumber);
                    }
                    status.Next(e => e.Status.State == ImagerState.Printing);

                    // The record is for page 100, which is why the wait below looks for that page
                    // number.
                    imager.SendPrintRecord(0, 100, 0, 0, new byte[] { 1, 2, 3 });
                    pages.Next(e => e.PageNumber == 100);
                    Assert.Equal(new byte[] { 1, 2, 3 }, engine.ReadReceived<PrintRecord>(MessageID.PRINT_RECORD).Single().recordBytes);

                    imager.SendStopPrinting(0);
                    status.Next(e => e.Status.State == ImagerState.Idle);
                    imager.SendRequestRecordCount();
                    // Three periodic pages plus the record page give at least 4. More pages may
                    // print before the stop takes effect, so this is not an equality.
                    Assert.True(recordCount.Next().RecordCount >= 4);
                }
                imager.Disconnect();
            }
        }

        [Fact]
        public void EmbeddedDatabaseIsLoadedAndReadBack()
        {
            using (PrintEngine engine = new PrintEngine(NUMBER, 5060526))
            {
                Imager imager = Connect(engine);
                byte[] database = new byte[10000];
                new Random(1).NextBytes(database);
                string file = Path.GetTempFileName();
                File.WriteAllBytes(file, database);
                using (var ack = new EventLog<Imager.ReceivedAckEvent>(imager.Id))
                using (var databaseFile = new EventLog<Imager.ImagerEmbeddedDatabaseFileEvent>(imager.Id))
                {
                    imager.SendLoadEmbeddedDatabase(file);
                    // The ack carries the acknowledged message ID as a byte.
                    Assert.Equal((byte)MessageID.LOAD_EMBEDDED_DATABASE, ack.Next().messageID);
                    imager.SendRequestEmbeddedDatabase();
                    Imager.ImagerEmbeddedDatabaseFileEvent received = databaseFile.Next();
                    Assert.Equal(database.Length, received.TotalLength);
                    // The event names a file on disk, and its contents must equal the seeded
                    // random bytes exactly.
                    Assert.Equal(database, File.ReadAllBytes(received.DataFilePath));
                }
                imager.Disconnect();
                File.Delete(file);
            }
        }

        [Fact]
        public void PrintJobsPurgeAndDiagnostics()
        {
            using (PrintEngine engine = new PrintEngine(NUMBER, 5060526))
            {
                Imager imager = Connect(engine);
                using (var jobsList = new EventLog<Imager.ImagerPrintJobsListEvent>(imager.Id))
                using (var purgeDone = new EventLog<PurgeDone>(imager.Id))
                using (var fpga = new EventLog<Imager.ReadFpgaDataForHostEvent>(imager.Id))
                using (var bulk = new EventLog<Imager.ReadBulkDataReturnEvent>(imager.Id))
                using (var preview = new EventLog<ImagePreviewData>(imager.Id))
                {
                    imager.SendStorePrintJob(new byte[100]);
                    imager.SendListPrintJobs();
                    // This assumes the engine starts with no stored jobs, since the list must hold
                    // only this 100-byte one.
                    Assert.Equal(100u, jobsList.Next().PrintJobs.Single().fileSize);
                    imager.SendTestPurge();
                    purgeDone.Next();

                    imager.SendFpgaWriteCommand(0x40, 0x1234);
                    // The answer releases the queue at once, well within this wait for it.
                    imager.SendFpgaReadCommand(0x40, 10000);
                    Assert.Equal(0x1234u, fpga.Next().fpgaData);
                    imager.SendReadBulkCommand(0x3C, 3, true);
                    // Three words from 0x3C are 0x3C, 0x40 and 0x44. Only the middle one was
                    // written, so it alone holds 0x1234.
                    Assert.Equal(new uint[] { 0, 0x1234, 0 }, bulk.Next().data);
                    imager.SendImagePreview(true);
                    Assert.Equal(1000u, preview.Next().M_Width_Pixels);
                }
                imager.Disconnect();
            }
        }
    }
}
