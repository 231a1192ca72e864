// The master server stand-in's in-app purchase receipt check (not the game's master server): it
// has no store to verify a receipt with, so it refuses every one and grants nothing.
using System;

public partial class Master
{
	/// <summary>
	/// StoreRPCManager.AndroidIAP: a Google Play receipt. Always false (not valid), so the client
	/// awards nothing and consumes the product.
	/// </summary>
	public bool AndroidIAP(string productId, string signature, string originalJson)
	{
		Console.WriteLine("[master] receipt for " + productId + " refused: no store to verify it with");
		return false;
	}
}
