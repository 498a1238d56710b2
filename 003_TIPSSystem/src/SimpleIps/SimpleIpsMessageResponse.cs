/*
 * Holds one pending reply wait: whether it is active, the message sent, the reply received and the
 * expected reply ID, all starting idle and empty.
 */
namespace TIPSSystem.SimpleIps
{
  internal class SimpleIpsMessageResponse
  {
    public bool Waiting { get; set; }
    public ISimpleIpsCommand SentMessage { get; set; }
    public ISimpleIpsCommand ResponseData { get; set; }
    public uint ResponseMessageID { get; set; }

    public SimpleIpsMessageResponse()
    {
      this.Waiting = false;
      this.SentMessage = null;
      this.ResponseData = null;
      this.ResponseMessageID = 0;
    }
  }
}
