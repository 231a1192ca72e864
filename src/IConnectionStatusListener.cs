/// <summary>
/// Told by a Client how its connection goes. OnConnectComplete returns the listener that gets the
/// incoming messages, or null to get none.
/// </summary>
public interface IConnectionStatusListener
{
	IIncomingDataListener OnConnectComplete(bool success);
	void OnConnectionBroken();
	void OnHeaderFailure();
}
