/*
 * Abstract base for the network manager. Each instance's Awake assigns itself to the static inst,
 * so the last instance to wake is the one exposed. Update ticks the master client every frame once
 * a subclass sets it, and subclasses override the empty connection callbacks.
 */
using UnityEngine;

public abstract class MetagameNetworkManager : MonoBehaviour {

    public static MetagameNetworkManager inst { get; private set; }

	public MatchInfo ActiveMatch { get; protected set; }

	public string ActiveMatchId
	{
		// Gives "None" when no match is active.
		get { return (ActiveMatch != null) ? ActiveMatch.id : "None"; }
	}

	protected MasterClient masterClient = null;
	protected abstract RpcReferenceMap GetRpcMessageHandler();

	protected virtual void Awake() {
        inst = this;
    }

	void Update()
	{
		if(masterClient != null)
		{
			masterClient.Tick();
		}
	}

	protected virtual void OnConnected()
	{
	}

	protected virtual void OnConnectedFailure()
	{
	}

	protected virtual void OnDisconnected()
	{
	}
}
