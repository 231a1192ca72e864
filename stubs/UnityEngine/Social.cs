// Stand-in for the Unity engine's social platform (UnityEngine.Social, UnityEngine.SocialPlatforms;
// not Unity): no platform to sign in to, so the local user stays signed out.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		public static ILocalUser localUser { get; } = new SignedOutUser();

		class SignedOutUser : ILocalUser
		{
			public string id { get { return ""; } }

			/// <summary>Answers on a later frame, as a sign-in service does.</summary>
			public void Authenticate(Action<bool, string> callback) { EnginePlayer.RunOnMainThread(() => callback(false, "No social platform on this machine")); }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		void Authenticate(Action<bool, string> callback);
	}
}
