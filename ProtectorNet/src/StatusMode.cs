namespace ProtectorNet
{
    /// <summary>
    /// Device status
    /// </summary>
   public enum StatusMode
    {
       /// <summary>
       /// Input device
       /// </summary>
        Inputs=1,
       /// <summary>
       /// Relay device
       /// </summary>
        Relays = 2,
       /// <summary>
       /// IO mode
       /// </summary>
        IO=3,
       /// <summary>
       /// Door device
       /// </summary>
        Doors= 4,
       /// <summary>
       /// Elevator device
       /// </summary>
        Elevators = 8,
       /// <summary>
       /// System device
       /// </summary>
        System = 16 | Elevators,
       /// <summary>
       /// Panel device
       /// </summary>
        Panels = 255
   }
}
