/*
 * Loads a firmware file written as Motorola S-records and turns it into one contiguous binary
 * image, with its base address, its length and a 32-bit word sum. LoadImageInfo comes first: it
 * clears earlier results, stores the path and reads the version from the file name. LoadImageData
 * then reads the file and parses it, writing the decoded bytes over the same buffer from its
 * start, behind the text still being read. One caller parses at a time under _syncRoot, while a
 * concurrent caller waits for the event that a successful parse sets.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace V4Communications
{
  /// <summary>
  /// Loads and grants access to a firmware image
  /// used for updating imager.
  /// </summary>
  public class FirmwareImage
  {
    // Private members
    private string m_firmwareFile = "";
    private string m_plateFormName = "";
    private byte[] m_imageData = null;
    private uint m_baseAddress = 0;
    private uint m_recordLen = 0;
    private uint m_checksum = 0;
    private uint m_version = 0;

    #region Properties
    public string FirmwareFile
    {
      get
      {
        return m_firmwareFile;
      }
    }

    public uint Version
    {
      get
      {
        return m_version;
      }
    }

    public string PlateFormName
    {
      get
      {
        return m_plateFormName;
      }
    }

    /// <summary>
    /// After a successful load only the first RecordLen bytes are image data; a 0 and left-over
    /// file text follow them. The field is set to null when a record fails its checks.
    /// </summary>
    public byte[] ImageData
    {
      get
      {
        return m_imageData;
      }
    }

    public uint BaseAddress
    {
      get
      {
        return m_baseAddress;
      }
    }
    public uint RecordLen
    {
      get
      {
        return m_recordLen;
      }
    }
    public uint Checksum
    {
      get
      {
        return m_checksum;
      }
    }
    /// <summary>
    /// Set false when a parse starts and true only when one completes, so LoadImageData reports
    /// success through it.
    /// </summary>
    public bool ImageReady { get; private set; }
    #endregion

    #region Constructor
    public FirmwareImage()
    {
      Init();
    }

    private void Init()
    {
      m_firmwareFile = "";
      m_plateFormName = "";
      m_imageData = null;
      m_baseAddress = 0;
      m_recordLen = 0;
      m_checksum = 0;
      m_version = 0;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// 
    /// </summary>
    /// <param name="firmwareFile"></param>
    public void LoadImageInfo(string firmwareFile)
    {
      Init();
      m_firmwareFile = firmwareFile;
      m_version = ExtractVersionNumber(firmwareFile);      
    }

    private readonly object _syncRoot = new object();
    /// <summary>
    /// Reset when a parse starts and set only when it succeeds; callers that find the lock taken
    /// wait on it.
    /// </summary>
    private ManualResetEvent _loadingDoneEvent = new ManualResetEvent(false);
    public bool LoadImageData()
    {
      bool success = false;
      // Only one caller parses. A caller that cannot take the lock at once waits up to 10 seconds
      // for the running parse to succeed, then reports ImageReady, so a failed or slower parse
      // makes it return false.
      if (Monitor.TryEnter(_syncRoot))
      {
        try
        {
          InnerLoadImageData();
          // InnerLoadImageData's own return value is not used; ImageReady carries the result.
          success = this.ImageReady;
        }
        catch (IndexOutOfRangeException)
        {
          // A record cut short by the end of the file fails the load like a bad record.
          m_imageData = null;
        }
        finally
        {
          Monitor.Exit(_syncRoot);
        }
      } 
      else if(_loadingDoneEvent.WaitOne(10000, false))
      {
        success = this.ImageReady;
      }
      return success;
    }

    private bool InnerLoadImageData()
    {
      this.ImageReady = false;
      _loadingDoneEvent.Reset();
      // Re-enters the monitor already held through LoadImageData.
      lock(_syncRoot)
      {
        // Read the image from the file
        try
        {
          using(FileStream stream = File.OpenRead(m_firmwareFile))
          {
            // One extra byte holds a 0 terminator. Every scan loop below stops at 0, but a record's
            // count can still reach past the end of a file that is cut short.
            m_imageData = new byte[stream.Length+1];
            int bytesRead = stream.Read(m_imageData, 0, (int)stream.Length);
            m_imageData[bytesRead] = 0;
          }
        }
        catch (Exception)
        {
          return false;
        }


        byte[] cp = m_imageData;
        byte[] ep = null;

        int epRecordIndex = 0;
        uint Address, dwBaseAddress = 0, dwCurrentAddress = 0, dwLength;
        int index = 0;
        uint data;
        uint checksum;

        // Skip initial SO if any
        if (cp[index] == 'S' && cp[index + 1] == '0')
        {
          index += 2;
          int nameIndex = index;
          while (cp[index] != 0 && cp[index] != 13 && cp[index] != 10)
            index++;
          if(cp[index] != 0)
          {
            m_plateFormName = Encoding.ASCII.GetString(cp, nameIndex, index - nameIndex);
            index++;
          }
        }

        // Each pass finds the next record start, an 'S' followed by a digit 1 to 8, so S0 and S9
        // records and all other text are skipped.
        while (cp[index] > 0)
        {
          while (cp[index] > 0 && (cp[index] != 'S' || (cp[index + 1] <= '0' || cp[index + 1] >= '9')))
            index ++;

          if (cp[index] > 0)
          {

            //check sum for each record
            if (CheckChecksum(cp, index) == 0)
            {
              m_imageData = null;
              return false;
            }

            // data length in the record
            byte dataLen = ConvertByte(cp, index + 2);

            // S1, S2 and S3 carry data behind 2, 3 and 4 address bytes (type digit plus one). The
            // count covers address, data and checksum, so an S1 with count 0x13 holds 19 - 1 - 2 =
            // 16 data bytes.
            if (cp[index + 1] < '5')
            {
              // data record
              Address = 0;
              int numAddressByte = (cp[index + 1] - '0') + 1;
              // Skips the 'S', the type digit and the two count characters.
              index += 4;
              dataLen--;
              while (numAddressByte > 0)
              {
                Address <<= 8;
                Address |= ConvertByte(cp, index);
                index += 2;
                dataLen--;
                numAddressByte--;
              }

              // The first data record's address becomes the image base, and output starts at
              // offset 0 of the same buffer.
              if (ep == null) //first address
              {
                dwCurrentAddress = dwBaseAddress = Address;
                ep = m_imageData;
                epRecordIndex = 0;
              }
              else if (dwCurrentAddress != Address)  //new address and change the record
              {
                if (dwCurrentAddress > Address)     //new address is ahead of current memory block
                {
                  m_imageData = null;
                  return false;
                }

                // A jump from 0x100 to 0x104 writes four zero bytes, so the output offset keeps
                // matching the address minus the base.
                while (dwCurrentAddress != Address)     //fill the gap
                {
                  dwCurrentAddress++;
                  ep[epRecordIndex++] = 0;
                }

                // Output overtaking the text read position would overwrite records not yet parsed,
                // so the load fails.
                if (epRecordIndex > index)
                {
                  m_imageData = null;
                  return false; //not enough space for record
                }
              }


              while (dataLen > 0)
              {
                ep[epRecordIndex++] = ConvertByte(cp, index);
                index += 2;
                dataLen--;
                dwCurrentAddress++;
              }


            }
            else //S5 - data counter/termination or S7 - predefined entry address
            {
              // S7 and S8 carry a start address of 0x39 - type + 2 bytes: 4 for S7 and 3 for S8,
              // read into data. For S5 only its two type characters are skipped.
              if (cp[index + 1] >= '7')	//start address
              {
                data = 0;
                int numAddressByte = 0x39 - cp[index + 1] + 2;
                index += 4;
                while (numAddressByte > 0)
                {
                  data <<= 8;
                  data |= ConvertByte(cp, index);
                  index += 2;
                  dataLen--;
                  numAddressByte--;
                }
              }
              else
              {
                index += 2;
              }

            }

          } // of if
        } //of while

        // No data record at all means no image.
        if (ep == null)
        {
          m_imageData = null;
          return false;
        }

        //do calculation on the length of data
        while ((dwCurrentAddress & 0x3) > 0)
        {
          ep[epRecordIndex++] = 0;
          dwCurrentAddress++;
        }
        ep[epRecordIndex] = 0x0;

        // The length includes gap and pad bytes; base 0x1000 and end 0x1008 give 8.
        dwLength = dwCurrentAddress - dwBaseAddress;
        checksum = 0;
        // Each 4 bytes are read as one big-endian word whatever the host order, so 01 02 03 04
        // gives 0x01020304, and the words are summed with wraparound.
        for (int i = 0; i < dwLength; i += 4)
        {
          data = System.BitConverter.ToUInt32(m_imageData, i);
          checksum += (uint)IPAddress.HostToNetworkOrder((int)data);
        }
        m_checksum = checksum;

        m_baseAddress = dwBaseAddress;
        m_recordLen = dwLength;
      }// Lock

      this.ImageReady = true;
      _loadingDoneEvent.Set();
      
      return true;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Sums the count byte and the count bytes after it, which include the record's own checksum,
    /// in a wrapping byte. A valid record totals 0xFF; returns 1 if so, else 0.
    /// </summary>
    private static int CheckChecksum(byte[] cp, int index)
    {
      index += 2;
      byte len = ConvertByte(cp, index);
      byte checksum = len; //self add to checksum

      while (len > 0)
      {
        index += 2;
        checksum += ConvertByte(cp, index);
        len--;
      }

      if (checksum == 0xff)
        return 1;
      else
        return 0;
    }

    /// <summary>
    /// Turns two hex characters at index into one byte, case-insensitively; 'a5' gives 10 * 16 + 5
    /// = 0xA5.
    /// </summary>
    private static byte ConvertByte(byte[] cp, int index)
    {
      byte byteval = 0;
      char current = Char.ToUpper((char)cp[index]);
      if (current >= 'A')
        byteval = (byte)((current + 10 - 'A') << 4);
      else
        byteval = (byte)((current - '0') << 4);
      current = Char.ToUpper((char)cp[index + 1]);
      if (current >= 'A')
        byteval += (byte)(current + 10 - 'A');
      else
        byteval += (byte)(current - '0');

      return byteval;
    }

    /// <summary>
    /// Takes the digits between the last "_B" and the last "_APP" of the file name, so
    /// "X_B42_APP.hex" gives 42; any failure to cut or parse gives 0.
    /// </summary>
    private static uint ExtractVersionNumber(string firmwareFile)
    {
      uint version = 0;

      string filename = Path.GetFileNameWithoutExtension(firmwareFile);
      int bIndx = filename.LastIndexOf("_B");
      int aIndx = filename.LastIndexOf("_APP");
      try
      {
        string verStr = filename.Substring(bIndx + 2, aIndx - (bIndx + 2));
        version = Convert.ToUInt32(verStr);
      }
      catch
      {
        version = 0;
      }

      return version;
    }
    #endregion
  }
}
