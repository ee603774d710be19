/*
 * Gives status device categories fixed numeric codes, starting at zero.
 */
namespace ProtectorNet.CommServer

{
    #region RS

    public enum StatusDeviceType
    {
        Door = 0,
        Input = 1,
        Output = 2,
        Floor = 3
    }

    #endregion
}
