namespace ProtectorNet
{
    /// <summary>
    /// The remarks after each value mark a manual override (TOM) or a schedule resume, where
    /// schedule 0 restores the last manual state.
    /// </summary>
    public enum RelayOverrideType : byte
    {
        Deactivate = 0,                 // TOM
        Activate = 1,                   // TOM
        ResumeLastState = 2,            // Schedule 0 (last TOM) //panel sends it
        ResumeLastSchedule = 3,         // Schedule 1
        Toggle = 4                      // TOM
    }
}
