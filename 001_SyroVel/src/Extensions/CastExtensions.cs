/*
 * Turns a nullable bool into a bool, reading null as false.
 */
namespace SyroVel.Extensions
{
    public static class CastExtensions
    {
        public static bool Cast(this bool? val) {
            return val is not null && val.Value;
        }
    }
}
