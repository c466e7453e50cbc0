/*
 * Rounds to three decimals by default, using Math.Round's midpoint-to-even rule.
 */
namespace SyroVel.Utils;
public static class Numbers
{
    public static double Round(this double num, int decimals = 3)
    {
        return Math.Round(num, decimals);
    }
}
