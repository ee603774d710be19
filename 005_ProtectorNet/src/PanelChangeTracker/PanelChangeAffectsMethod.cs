namespace ProtectorNet.PanelChangeTracker
{
    /// <summary>
    /// There is no Flags attribute, but the powers of two allow combinations. For example, Add |
    /// Modify = 5, which has no named member.
    /// </summary>
    public enum PanelChangeAffectsMethod
    {
        None = 0,
        Add = 1,
        Delete = 2,
        Modify = 4
    }
}
