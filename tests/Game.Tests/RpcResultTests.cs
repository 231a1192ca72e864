/*
 * Checks that a failed RpcResult formats its description from the format and arguments and maps
 * its error code to a message entry, while a value converted implicitly has success and no
 * message.
 */
using Xunit;

public class RpcResultTests
{
	[Fact]
	public void AFailureWithACodeFindsItsMessageAndAPlainValueFindsNone()
	{
		RpcResult<int> failed = RpcResult<int>.Fail(ServerErrorCode.PartyCantSendMessage, "party {0} closed", "p1");
		Assert.False(failed.success);
		Assert.Equal("party p1 closed", failed.errorDescription);
		Assert.True(failed.TryGetErrorCodeMessage(out ProtoDataRef message));
		Assert.Equal("ErrorMsg_PartyCantSendMsg", message.Id);

		RpcResult<int> value = 5;
		Assert.True(value.success);
		Assert.False(value.TryGetErrorCodeMessage(out _));
	}
}
