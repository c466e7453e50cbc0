using System;

internal class TrialGuard
{
    /// <summary>
    /// Set before the check, so after one failure later calls in the session return without
    /// throwing.
    /// </summary>
    private static bool expiryChecked = false;

    internal static void EnsureNotExpired()
    {
        if (!expiryChecked)
        {
            expiryChecked = true;

            DateTime targetDate = DateTime.Now;
            DateTime referenceDate = new DateTime(2025, 9, 3);

            // Days truncates toward zero, so 13.9 days counts as 13.
            int totalDays = (targetDate - referenceDate).Days;

            // The trial runs out once the date is 14 or more days away from the reference date
            if (Math.Abs(totalDays) >= 14)
            {
                throw new Exception(ResourceStrings.pyM1eVFCveMv9BuGJ6(840));
            }
        }
    }
}
