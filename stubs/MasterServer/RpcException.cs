// Part of the master server stand-in: thrown by a handler, it becomes a failed RpcResult answer
// carrying the error code.
using System;

public class RpcException : Exception
{
	public readonly ServerErrorCode errorCode;

	public RpcException(ServerErrorCode errorCode, string description = null)
		: base(description ?? errorCode.ToString())
	{
		this.errorCode = errorCode;
	}
}
