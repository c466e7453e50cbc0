/*
 * Throws an exception on the first call if today is 14 or more days from a fixed date.
 */
using System;

internal class ExpiryGuard
{
	private static bool alreadyChecked;

	internal static void CheckExpiry()
	{
		if (!alreadyChecked)
		{
			// Set before the test, so any later call returns at once, even after an exception.
			alreadyChecked = true;
			// Abs counts days on either side, so a clock 14 days early also throws.
			if (Math.Abs((DateTime.Now - new DateTime(2025, 9, 3)).Days) >= 14)
			{
				throw new Exception(MYcw9uffxdYPAXmUtn.pyM1eVFCveMv9BuGJ6(374));
			}
		}
	}
}
