// Stand-in for the Facebook and guest sign-in services, which are not rebuilt here: Facebook answers "not signed in"; the guest
// sign-in, the game's own server's sign-in by device, which needs no account, answers "signed in".
using System;
using UnityEngine;

namespace SignIn
{
	public static class SignInService
	{
		public static void FacebookLogIn(bool _SavedLoggedIn, Action<bool> _Callback)
		{
			Debug.Log("Sign-in stand-in: Facebook answers not signed in");
			_Callback(false);
		}

		public static void GuestLogIn(Action<bool> _Callback)
		{
			Debug.Log("Sign-in stand-in: guest sign-in answers signed in");
			_Callback(true);
		}
	}
}
