/*
 * Throws on the first call if the local date falls outside a fixed window around a reference day.
 */
using System;

internal class ExpirationGuard
{
	private static bool checkedOnce;

	internal static void EnsureNotExpired()
	{
		if (!ExpirationGuard.checkedOnce)
		{
			// Set before the check, so calls after a throw return without checking.
			ExpirationGuard.checkedOnce = true;
			if (Math.Abs((DateTime.Now - new DateTime(2025, 9, 3)).Days) >= 14)
			{
				throw new Exception(ResourceStrings.GetString(744));
			}
		}
	}
}
