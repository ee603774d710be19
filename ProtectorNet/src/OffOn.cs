/*
 * A two-state integer setting, with Off as 0 and On as 1.
 */
namespace ProtectorNet
{
    public enum OffOn : int
    {
        Off = 0,

        On = 1,
    }    
}
