/*
 * Kinds of map objects, each with a Description attribute for display; only UnmanagedDoor's text
 * differs from its name.
 */
namespace ProtectorNet.Enums
{
    using System.ComponentModel;

    public enum MapObjectType
    {
        [Description("Door")]
        Door = 0,
        [Description("Floor")]
        Floor = 1,
        [Description("Camera")]
        Camera = 2,
        [Description("Input")]
        Input = 3,
        [Description("Output")]
        Output = 4,
        [Description("Area")]
        Area = 5,
        [Description("Unmanaged Door")]
        UnmanagedDoor = 6
    }
}
