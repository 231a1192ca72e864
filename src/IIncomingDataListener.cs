/// <summary>
/// Gets each message a Client reads, unmasked, without its frame header.
/// </summary>
public interface IIncomingDataListener
{
	void OnIncomingData(byte[] data);
}
