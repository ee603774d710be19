/*
 * Holds both the override state values and the three override kinds: time, schedule and resume.
 */
namespace ProtectorNet
{
    public enum OverrideType : int
    {
        NoOverride = 0,                     
        OverriddenUntilResume = 1,              //panel sends it
        OverriddenUntilNextSchedule = 2,        //panel sends it
    }

    public enum OverrideTypes : int
    {
        Time = 0,
        Schedule = 1,
        Resume = 2,
    }
}
