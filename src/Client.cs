/*
 * Keeps a TCP connection that is driven only by polling: Tick is called over and over, starts the
 * connection on its first call and later finishes it, then moves on any asynchronous reads and
 * writes that have completed, without blocking. Each frame is two 4-byte ints, the bitwise
 * complement of the payload length and then the length itself, followed by the payload. All bytes
 * of a frame are XORed with the build key as one continuous keystream. Outgoing payloads wait in a
 * queue and are written one frame at a time. Incoming payloads go to the listener returned by the
 * connect callback, and failures close the socket and are reported to the status listener.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.IO;

using System.Collections.Generic;

using UnityEngine;

class Client {
	private TcpClient tcpClient;
	private IConnectionStatusListener connectionStatuslistener;
	private IIncomingDataListener incomingDataListener;

	private string host;
	private int port;
	
	private bool triedToConnect;
	
	private IAsyncResult connectAsyncResult;
	private IAsyncResult readAsyncResult;
	private IAsyncResult writeAsyncResult;
	
	/// <summary>
	/// readBuffer points either at headerReadBuffer or at a payload array, and the reference
	/// comparison in Tick tells which phase the read is in; readRemaining counts the bytes still
	/// missing from it.
	/// </summary>
	private byte[] readBuffer;
	private int readRemaining;
	
	/// <summary>
	/// writingHeader0 and writingHeader1 mark which of a frame's three writes is in flight: the
	/// complement, the length, or the payload when both are false.
	/// </summary>
	private bool writingHeader0;
	private bool writingHeader1;
	private List<byte[]> outgoingQueue = new List<byte[]>();

	private byte[] headerReadBuffer = new byte[2 * sizeof(int)];
	
	internal Client(IConnectionStatusListener connectionStatusListener_,
	                string host, int port) {
		connectionStatuslistener = connectionStatusListener_;
		this.host = host;
		this.port = port;
		triedToConnect = false;
	}

	private void Connect() {
		// Set before the attempt, so a failed attempt is not repeated on later Ticks.
		triedToConnect = true;

		try {
			IPAddress addr = ResolveAddr(host);
			tcpClient = new TcpClient(addr.AddressFamily);
			connectAsyncResult = tcpClient.BeginConnect(
				addr, port, null, null);
		} catch (Exception) {
			ConnectionFailure();
		}
	}

	/// <summary>
	/// Prefers the first IPv4 address and falls back to the first entry of any family; an empty
	/// result throws from the indexer, and Connect reports that as a connection failure.
	/// </summary>
	private static IPAddress ResolveAddr(string host)
	{
		var resolvedIps = Dns.GetHostAddresses(host);
		var ip = resolvedIps[0];
		foreach (var current in resolvedIps)
		{
			if (current.AddressFamily == AddressFamily.InterNetwork)
			{
				ip = current;
				break;
			}
		}
		return ip;
	}

	/// <summary>
	/// Queues only while connected and otherwise drops the data; nulling the caller's reference
	/// hands the array over, because Tick later XORs it in place.
	/// </summary>
	public void Send(ref byte[] data) {
		if (tcpClient != null && tcpClient.Connected) {			
			outgoingQueue.Add(data);

			data = null;
		}
	}

	/// <summary>
	/// XORs in place and returns the same array; offset places data inside the frame's keystream,
	/// so with a 5-byte key payload byte 0 uses key[(0+8)%5] = key[3].
	/// </summary>
	private static byte[] XorCipher(byte[] data, byte[] key, int offset = 0) {
		if (key.Length > 0) {
			for (int i = 0; i < data.Length; i++) {
				data[i] = (byte)(data[i] ^ key[(i + offset) % key.Length]);
			}
		}
		return data;
	}
	
	public void Tick() {
		if (connectAsyncResult != null && connectAsyncResult.IsCompleted) {
			try {
				tcpClient.EndConnect(connectAsyncResult);
			} catch (SocketException) {

			} catch (Exception e) {
				Debug.LogError(e);
			}

			connectAsyncResult = null;

			// The callback's return value becomes the receiver of every incoming payload.
			incomingDataListener = connectionStatuslistener.OnConnectComplete(tcpClient.Connected);
			
			if (tcpClient.Connected) {
				readBuffer = headerReadBuffer;
				readRemaining = readBuffer.Length;
				// Each read asks only for the missing tail: after 3 of 8 header bytes arrive,
				// readRemaining is 5 and the next read starts at offset 3.
				readAsyncResult = tcpClient.GetStream().BeginRead(readBuffer, readBuffer.Length - readRemaining, readRemaining, null, null);
			}
		}

		if (tcpClient == null) {
			if (!triedToConnect) {
				Connect();
			}
			return;
		}

		if (!tcpClient.Connected) {
			return;
		}

		while (readAsyncResult != null) {
			if (readAsyncResult.IsCompleted) {
				int bytesRead = 0;
				try {
					bytesRead = tcpClient.GetStream().EndRead(readAsyncResult);
				} catch (IOException) {
					bytesRead = 0;
				}

				readAsyncResult = null;

				// Zero bytes means the peer closed the stream, and a failed EndRead is handled the
				// same way.
				if (bytesRead == 0) {
					ConnectionFailure();
					return;
				}

				readRemaining -= bytesRead;
				try {
					if (readRemaining > 0) {
                    } else if (readBuffer == headerReadBuffer) {
						XorCipher(headerReadBuffer, GeneratedBuildData.BuildSecretKey);

						int readHeader = BitConverter.ToInt32(headerReadBuffer, 0);
						int readLength = BitConverter.ToInt32(headerReadBuffer, sizeof(int));
						// The sender writes ~L and then L, which share no set bits (L = 5 gives
						// 0xFFFFFFFA and 0x5), so any overlap rejects the header.
						if ((readHeader & readLength) != 0) {
							HeaderFailure();
							break;
						}

						// A negative length makes this allocation throw OverflowException, which
						// the handler below turns into a header failure.
						readBuffer = new byte[readLength];
						readRemaining = readLength;
					} else {
						// Offset 8 resumes the keystream where the header ended, matching the
						// writer.
						incomingDataListener.OnIncomingData(XorCipher(readBuffer, GeneratedBuildData.BuildSecretKey, headerReadBuffer.Length));
						
						readBuffer = headerReadBuffer;
						readRemaining = headerReadBuffer.Length;
					}
				} catch (Exception exception) {
					// OverflowException, raised by a negative length, counts as a header failure
					// but is not logged.
					if(exception.GetType() != typeof(OverflowException)) {
						Debug.LogError("Header exception " + exception.GetType() + " " + exception.Message);
					}
					HeaderFailure();
					break;
				}

				readAsyncResult = tcpClient.GetStream().BeginRead(readBuffer, readBuffer.Length - readRemaining, readRemaining, null, null);
			} else {
				break;
			}
		}
		
		while (outgoingQueue.Count > 0) {
			if (writeAsyncResult == null) {
				writingHeader0 = true;
				// Each frame begins with ~length at keystream offset 0; the next int uses offset 4
				// and the payload offset 8.
				writeAsyncResult = tcpClient.GetStream().BeginWrite(XorCipher(BitConverter.GetBytes(~outgoingQueue[0].Length), GeneratedBuildData.BuildSecretKey), 0, sizeof(int), null, null);
			}
			
			if (writeAsyncResult.IsCompleted) {
				try {
					tcpClient.GetStream().EndWrite(writeAsyncResult);
				} catch (IOException) {
					// A failed write discards every queued frame, not just the current one.
					outgoingQueue.Clear();
					writeAsyncResult = null;
					ConnectionFailure();
					break;
				} catch (ObjectDisposedException) {
					outgoingQueue.Clear();
					writeAsyncResult = null;
					ConnectionFailure();
					break;
				}

				writeAsyncResult = null;

				if (writingHeader0) {
					writingHeader0 = false;
					writingHeader1 = true;
					writeAsyncResult = tcpClient.GetStream().BeginWrite(XorCipher(BitConverter.GetBytes(outgoingQueue[0].Length), GeneratedBuildData.BuildSecretKey, sizeof(int)), 0, sizeof(int), null, null);
				} else if (writingHeader1) {
					writingHeader1 = false;
					writeAsyncResult = tcpClient.GetStream().BeginWrite(XorCipher(outgoingQueue[0], GeneratedBuildData.BuildSecretKey, 2 * sizeof(int)), 0, outgoingQueue[0].Length, null, null);
				} else {
					// A frame leaves the queue only after its payload write completes, so queue
					// order is send order.
					outgoingQueue.RemoveAt(0);
				}
			} else {
				break;
			}
		}
	}
	
	private void HeaderFailure() {
		Disconnect();
		connectionStatuslistener.OnHeaderFailure();
	}
	
	private void ConnectionFailure() {
		Disconnect();
		connectionStatuslistener.OnConnectionBroken();
	}

	public void Disconnect()
	{
        // Exceptions are swallowed and tcpClient stays set, so later Ticks stop at the Connected
        // check and never reconnect.
        if (tcpClient != null) 
		{
		    try
		    {
                tcpClient.GetStream().Close();
                tcpClient.Close();
            }
            catch 
		    { }
		}
	}
	
	public bool Connected
	{
		get { return tcpClient != null && tcpClient.Connected; }
	}
}
