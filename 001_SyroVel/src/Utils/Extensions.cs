/*
 * Turns a nullable bool into a plain bool, with null counting as false.
 */
namespace SyroVel.Utils;

public static class Extensions
{
    public static bool DeNull(this bool? value) => ( value != null && value.Value );
}
