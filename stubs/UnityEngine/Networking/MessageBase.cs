// Stand-in for the UNET messages (UnityEngine.Networking, not the real library): MessageBase,
// NetworkMessage with ReadMessage<T>, the handler delegate, the MsgType ids and the
// NetworkSystem messages the code reads.
using System;

namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		/// <summary>
		/// UNET's weaver generates these for derived messages from their fields; here a subclass
		/// that does not override them writes and reads nothing.
		/// </summary>
		public virtual void Serialize(NetworkWriter writer) { }
		public virtual void Deserialize(NetworkReader reader) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;

		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
		{
			var msg = new TMsg();
			msg.Deserialize(reader);
			return msg;
		}
	}

	public class MsgType
	{
		public const short ObjectSpawn = 3;
		public const short Owner = 4;
		public const short UpdateVars = 8;
		public const short Connect = 32;
		public const short Disconnect = 33;
		public const short Error = 34;
	}
}

namespace UnityEngine.Networking.NetworkSystem
{
	public class StringMessage : MessageBase
	{
		public string value;

		public StringMessage() { }
		public StringMessage(string v) { value = v; }

		public override void Serialize(NetworkWriter writer) { writer.Write(value); }
		public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
	}

	public class ErrorMessage : MessageBase
	{
		public int errorCode;

		public override void Serialize(NetworkWriter writer) { writer.Write(errorCode); }
		public override void Deserialize(NetworkReader reader) { errorCode = reader.ReadInt32(); }
	}
}
