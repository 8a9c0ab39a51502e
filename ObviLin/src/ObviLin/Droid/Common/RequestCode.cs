/*
 * Holds integer request codes that tell activity results apart.
 */
using Android.Content;

namespace ObviLin.Droid.Common
{
	internal static class RequestCode
    {
		public static readonly int SELECT_LANGUAGE_REQUEST = 1;
    }
}
