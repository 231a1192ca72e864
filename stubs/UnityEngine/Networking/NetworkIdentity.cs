// Stand-in for UnityEngine.Networking.NetworkIdentity, NetworkBehaviour, NetworkInstanceId and
// NetworkHash128 (UNET, not the real library): a spawned object's net id, which side it lives on
// and who owns it; behaviours write and read their state on spawn and after SetDirtyBit.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.Networking
{
	public sealed class NetworkIdentity : MonoBehaviour
	{
		NetworkHash128 _assetId;

		public NetworkInstanceId netId { get; internal set; }
		public bool isServer { get; internal set; }
		public bool isClient { get; internal set; }
		public bool isLocalPlayer { get; internal set; }
		public bool hasAuthority { get; internal set; }
		public NetworkConnection connectionToClient { get; internal set; }
		public NetworkConnection connectionToServer { get; internal set; }

		/// <summary>Unless set, made from the prefab's name (an instance's without "(Clone)").</summary>
		public NetworkHash128 assetId
		{
			get { return _assetId.IsValid() ? _assetId : NetworkHash128.FromName(gameObject.name.Replace("(Clone)", "")); }
			set { _assetId = value; }
		}

		internal NetworkBehaviour[] behaviours { get { return GetComponents<NetworkBehaviour>(); } }

		/// <summary>Every connection observes every object here, so there is nothing to rebuild.</summary>
		public void RebuildObservers(bool initialize) { }
	}

	[RequireComponent(typeof(NetworkIdentity))]
	public class NetworkBehaviour : MonoBehaviour
	{
		public NetworkIdentity netIdentity { get { return GetComponent<NetworkIdentity>(); } }
		public NetworkInstanceId netId { get { return netIdentity.netId; } }
		public bool isServer { get { return netIdentity.isServer; } }
		public bool isClient { get { return netIdentity.isClient; } }
		public bool isLocalPlayer { get { return netIdentity.isLocalPlayer; } }
		public bool hasAuthority { get { return netIdentity.hasAuthority; } }
		public NetworkConnection connectionToClient { get { return netIdentity.connectionToClient; } }
		public NetworkConnection connectionToServer { get { return netIdentity.connectionToServer; } }

		public uint syncVarDirtyBits { get; private set; }
		/// <summary>The server sends this object's state to the remote clients in the next frame.</summary>
		public void SetDirtyBit(uint dirtyBit) { syncVarDirtyBits |= dirtyBit; }
		public void ClearAllDirtyBits() { syncVarDirtyBits = 0; }

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState) { return false; }
		public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
	}

	public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		public readonly uint Value;

		public NetworkInstanceId(uint value) { Value = value; }

		public bool IsEmpty() { return Value == 0; }
		public bool Equals(NetworkInstanceId other) { return Value == other.Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId other && Equals(other); }
		public override int GetHashCode() { return (int)Value; }
		public override string ToString() { return Value.ToString(); }
		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.Value == b.Value; }
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.Value != b.Value; }
	}

	public struct NetworkHash128
	{
		byte[] bytes;

		public bool IsValid() { return bytes != null && Array.Exists(bytes, b => b != 0); }

		internal static NetworkHash128 FromName(string name) { return new NetworkHash128 { bytes = MD5.HashData(Encoding.UTF8.GetBytes(name)) }; }

		public override string ToString() { return bytes == null ? new string('0', 32) : Convert.ToHexString(bytes).ToLowerInvariant(); }
	}
}
