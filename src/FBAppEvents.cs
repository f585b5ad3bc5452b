using Facebook.Unity;

/// <summary>
/// App events sent to Facebook.
/// </summary>
public static class FBAppEvents {

	public static void LaunchEvent () {
		FB.ActivateApp ();
	}
}
