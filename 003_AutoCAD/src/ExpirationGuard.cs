/*
 * Throws an exception on the first call when the clock is 14 or more days from a fixed date.
 */
using System;

internal class ExpirationGuard
{
    private static bool checkedOnce;

    internal static void EnsureNotExpired()
    {
        if (!checkedOnce)
        {
            // The flag is set before the test, so later calls skip the check even after it has
            // thrown.
            checkedOnce = true;
            // Abs makes dates 14 days before fail too; Days truncates, so 13.9 days still passes.
            if (Math.Abs((DateTime.Now - new DateTime(2024, 5, 26)).Days) >= 14)
            {
                throw new Exception(MessageLookup.pyM1eVFCveMv9BuGJ6(1508));
            }
        }
    }
}
