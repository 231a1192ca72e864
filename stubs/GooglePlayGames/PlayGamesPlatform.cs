// Stand-in for the Google Play Games plugin (GooglePlayGames; not the real library): activating it
// changes nothing, so Social's local user stays signed out.
namespace GooglePlayGames
{
	public static class PlayGamesPlatform
	{
		public static void Activate() { }
	}
}
