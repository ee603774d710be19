using ProtectorNet.ByteTools;
using System;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Panel login message.
    /// </summary>
    public class LoginPanelCommand
    {
        /// <summary>
        /// Messages shorter than this many bytes are parsed with the old layout even when the new
        /// format was requested.
        /// </summary>
        private const int NEW_FORMAT_MIN_LEN = 97;

        #region Properties

        /// <summary>
        /// MAC address - unique panel identifier.
        /// </summary>
        public string MacAddress { get; protected set; }

        /// <summary>
        /// Panel name as it was sent.
        /// </summary>
        public string PanelName { get; set; }
        
        /// <summary>
        /// Area name as it was sent.
        /// </summary>
        public string AreaName { get; protected set; }

        /// <summary>
        /// Firmware version.
        /// </summary>
        public FirmwareVersion FirmwareVersion { get; protected set; }

        /// <summary>
        /// Number of doors panel supports.
        /// </summary>
        public uint NumberOfDoors { get; protected set; }
        /// <summary>
        /// Number of readers panel supports.
        /// </summary>
        public uint NumberOfReaders { get; protected set; }
        /// <summary>
        /// Number of relays panel supports.
        /// </summary>
        public uint NumberOfRelays { get; protected set; }
        /// <summary>
        /// Number of inputs panel supports.
        /// </summary>
        public uint NumberOfInputs { get; protected set; }

        /// <summary>
        /// UTC offset in seconds.
        /// </summary>
        public short TimeZoneUTCOffset { get; protected set; }

        /// <summary>
        /// Login time, adjusted using UTC offset.
        /// </summary>
        public DateTime LoginTime { get; protected set; }
        /// <summary>
        /// Local server time.
        /// </summary>
        public DateTime ServerTime { get; protected set; }
        /// <summary>
        /// Is DST enabled or it's panel time not synchronized.
        /// </summary>
        public bool DSTEnabled { get; protected set; }
        /// <summary>
        /// Date when DST starts.
        /// </summary>
        public DateTime DSTStartDate { get; protected set; }
        /// <summary>
        /// Date when DST ends.
        /// </summary>
        public DateTime DSTStopDate { get; protected set; }
        /// <summary>
        /// Is DST currently active.
        /// </summary>
        public bool DSTActive { get; set; }

        /// <summary>
        /// Is panel time synchronized with local.
        /// </summary>
        public bool PanelTimeInSync { get; set; }

        /// <summary>
        /// Is it newer format?
        /// </summary>
        public bool NewFormat { get; set; }

        /// <summary>
        /// Which type of AES version is supported by this device
        /// </summary>
        public AESMode AesMode { get; set; }

        #endregion

        /// <summary>
        /// Is firmware too new for this application version?
        /// </summary>
        /// <param name="maxVersion">Maximum supported firmware version.</param>
        /// <returns>If true, firmware is newer.</returns>
        public bool FirmwareNewerThanCommServer(FirmwareVersion maxVersion)
        {
            // Relies on FirmwareVersion ordering; returns true only when strictly greater, so a
            // panel at exactly maxVersion is accepted.
            return FirmwareVersion > maxVersion;
        }

        /// <summary>
        /// Is firmware too old for this application version?
        /// </summary>
        /// <param name="minVersion">Minimum supported firmware version.</param>
        /// <returns>If true, firmware is older.</returns>
        public bool FirmwareOlderThanCommServer(FirmwareVersion minVersion)
        {
            // Strictly less, so a panel at exactly minVersion is accepted.
            return FirmwareVersion < minVersion;
        }

        /// <summary>
        /// Dissalow user to create instance.
        /// </summary>
        private LoginPanelCommand()
        {
        }

        /// <summary>
        /// Old layout: fields are read at fixed offsets out of order (area at 38 before panel name
        /// at 6), then sequentially from offset 70.
        /// </summary>
        private static void ParseOldLogin(ByteParser context, LoginPanelCommand obj)
        {
            // Parse the old format
            obj.NewFormat = false;

            // Get the current time on this server (UTC).
            obj.ServerTime = DateTime.UtcNow;

            // MAC address.
            obj.MacAddress = context
                .MoveTo(0)
                .ReadMacAddress();
            // Area name.
            obj.AreaName = context
                .MoveTo(38)
                .ReadString(16);
            // Panel name.
            obj.PanelName = context
                .MoveTo(6)
                .ReadString(16);
            // Skip static 16 bytes which are always 0.
            context
                .MoveTo(70);

            // Total number of doors.
            obj.NumberOfDoors = context.ReadByte();
            // Total number of readers.
            obj.NumberOfReaders = context.ReadByte();
            // Total number of relays.
            obj.NumberOfRelays = context.ReadByte();
            // Total number of inputs.
            obj.NumberOfInputs = context.ReadByte();

            // Skip 2 bytes (unknown)
            context.Skip(2);

            // Firmware version.
            obj.FirmwareVersion = context.ReadFirmwareVersion();

            // UTC offset of the panel time.
            obj.TimeZoneUTCOffset = context.ReadInt16();

            // Skip 2 bytes (unknown)
            context.Skip(2);

            // Is DST enabled on that panel
            obj.DSTEnabled = context.ReadBool();
            // Start of the DST
            obj.DSTStartDate = context.ReadDSTDateTime();
            // Stop of the DST
            obj.DSTStopDate = context.ReadDSTDateTime();
            // Is DST active now?
            obj.DSTActive = context.ReadBool();
            // Panel local time at the moment - adjusted to UTC.
            obj.LoginTime = context
                .ReadLoginDateTime()
                .AddHours((obj.TimeZoneUTCOffset / 2d) * -1);

            // Adjust login time for the active DST.
            if (obj.DSTEnabled && obj.DSTActive)
            {
                // We have active DST. adjust local panel time.
                obj.LoginTime = obj.LoginTime.AddHours(-1);
            }

            // Positive delta means the panel clock is ahead of the server; a gap of up to five
            // seconds either way counts as in sync.
            double timeDelta = (obj.LoginTime - obj.ServerTime).TotalSeconds;
            obj.PanelTimeInSync = (timeDelta <= 5 && timeDelta >= -5);
        }

        /// <summary>
        /// New layout: area name comes before panel name and DST dates are absent, with only an
        /// active flag sent after the login time.
        /// </summary>
        private static void ParseLogin(ByteParser context, LoginPanelCommand obj)
        {
            // Parse the new format
            obj.NewFormat = true;

            // Get the current time on this server (UTC).
            obj.ServerTime = DateTime.UtcNow;

            obj.MacAddress = context.MoveTo(0).ReadMacAddress();
            obj.AreaName = context.MoveTo(6).ReadString(16);
            // The 16-byte panel name follows directly after the 16-byte area name read from
            // offset 6.
            obj.PanelName = context.MoveTo(22).ReadString(16);
            
            // Bytes between the end of the panel name and offset 68 are not read.
            context.MoveTo(68);

            // next byte unknown - always 1
            context.Skip(1);

            // Total number of doors.
            obj.NumberOfDoors = context.ReadByte();
            // Total number of readers.
            obj.NumberOfReaders = context.ReadByte();
            // Total number of relays.
            obj.NumberOfRelays = context.ReadByte();
            // Total number of inputs.
            obj.NumberOfInputs = context.ReadByte();

            // Skip 2 bytes (unknown)
            context.Skip(2);

            // Firmware version.
            obj.FirmwareVersion = context.ReadFirmwareVersion();

            // Skip 2 bytes (always 0)
            context.Skip(2);

            // UTC offset of the panel time.
            obj.TimeZoneUTCOffset = context.ReadInt16();

            // Panel local time at the moment adjusted to UTC.
            obj.LoginTime = context
                .ReadLoginDateTime()
                .AddHours((obj.TimeZoneUTCOffset / 2d) * -1);

            // Skip 1 bytes (always 0)
            context.ReadByte();

            // Get active DST
            // We don't need DST start/stop date since this format is used
            // only on devices which are not using this.
            byte active = context.ReadByte();

            // As in the old layout, active DST moves the time an hour back.
            if (active > 0)
            {
                // We have active DST. adjust local panel time.
                obj.LoginTime = obj.LoginTime.AddHours(-1);
            }

            // Computed before the AES mode is read, so the sync result does not depend on the
            // trailing bytes.
            double timeDelta = (obj.LoginTime - obj.ServerTime).TotalSeconds;
            obj.PanelTimeInSync = (timeDelta <= 5 && timeDelta >= -5);

            // The AES mode is only set by the new layout; old-format logins leave it at the enum
            // default.
            obj.AesMode = context.ReadEnum<AESMode>();

            // skip 5 bytes at the end
            context.Skip(5);
        }

        /// <summary>
        /// newFormat only selects the preferred layout; the length check below may still force the
        /// old one.
        /// </summary>
        public static LoginPanelCommand PopulateFieldsFromData(byte[] data, bool newFormat)
        {
            return ByteParser.MapTo<LoginPanelCommand>(new LoginPanelCommand(), data, (context, obj) =>
            {
                // Falling back on length keeps the new-format reads from running past the end of a
                // short message, and also covers callers that ask for the old layout.
                if (!newFormat || data.Length < NEW_FORMAT_MIN_LEN)
                {
                    ParseOldLogin(context, obj);
                    return;
                }
                
                ParseLogin(context, obj);
            });
        }
    }
}
