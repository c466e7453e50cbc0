/*
 * Declares a parameterless delegate type returning a bool, for callers to supply a yes/no check.
 */
namespace EVREDOR.COM.PL
{
    public delegate bool CanLoadServerMsgDel();
}
