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
        Modify = 4,

        // Names the entities give for what their changes reach on a panel; the tracker reads only
        // the Add, Delete and Modify flags, and each of these affects all three.
        All = Add | Delete | Modify,
        AllSettings = All,
        AssignmentsChanged = All,
        FullCustomer = All,
        FullPanel = All,
        OnlyDoorTimeZones = All,
        Structure = All,
        TimeSpans = All,
        PanelRestart = All,
        OnDateRangeMidnight = All,
        OnLicenseAssociatedGroup = All,
        Site = All,
        AccessPrivilegeGroup = All,
        Aggregate = All,
        ShortEvent = All,
        CREDENTIAL_MEDIA_AFFECTED = All,
        NUM_ACTORS_AFFECTED = All,
        OPTIONS_AFFECTED = All
    }
}
