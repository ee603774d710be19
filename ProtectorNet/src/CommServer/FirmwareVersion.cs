/*
 * Parses and formats panel firmware version text into a value holding three numeric parts, a role,
 * a both-roles flag and a hardware device type. The string constructor splits on '.', '-', space
 * and parentheses. It reads the first three pieces as numbers, takes the role from the first
 * parenthesised text and takes the device type from the fourth piece. ToString builds display text
 * from these fields, and CompareTo orders values by the numbers alone. GetPanelModel maps a device
 * type to an update file path and a description.
 */
using System;

namespace ProtectorNet.CommServer
{
    public struct FirmwareVersion
    {
        /// <summary>
        /// Built with the numeric constructor, so it is 0.0.0 with role Master, no both-roles flag
        /// and device H8.
        /// </summary>
        public static FirmwareVersion Zero = new FirmwareVersion(0, 0, 0);

        public enum FirmwareType
        {
            Master,
            Slave,
            Enro,
            Unknown
        }

        /// <summary>
        /// FindPanelModelByFirmwareType sends these explicit numbers to the PanelModels query, so
        /// renumbering a member changes which model row is found. The values 3 and 6 have no
        /// member.
        /// </summary>
        public enum FirmwareDeviceType
        {
            H8 = 1,
            H16 = 2,
            OC8 = 4,
            OC16 = 5,
            ALR = 7,
            LR = 8,
            IO_Expander = 9
        }

        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public bool BothMasterSlave { get; set; }
        public FirmwareType Type { get; set; }
        public FirmwareDeviceType DeviceType { get; set; }

        /// <summary>
        /// Chaining to this() zero-fills the struct first, which C# requires before a struct
        /// constructor may call auto-property setters. The role and device type get the same
        /// defaults as in the string constructor.
        /// </summary>
        public FirmwareVersion(int major, int minor, int build) : this()
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
            this.BothMasterSlave = false;
            this.Type = FirmwareType.Master;
            this.DeviceType = FirmwareDeviceType.H8;
        }

        /// <summary>
        /// Worked example: "1.2.3-H8 (Both-MasterSlave)" splits into 1, 2, 3, H8, Both,
        /// MasterSlave. The numbers become 1.2.3, the parenthesised text sets BothMasterSlave with
        /// role Master, and the fourth piece gives H8. A null string throws NullReferenceException
        /// at Split.
        /// </summary>
        public FirmwareVersion(string ver) : this()
        {
            String[] parts = ver.Split(new char[] {'.', '-', ' ', '(', ')'}, StringSplitOptions.RemoveEmptyEntries);
            int count = parts.Length;
            // With fewer than three pieces the result keeps these defaults: 0.0.0, Master, H8.
            Major = Minor = Build = 0;
            BothMasterSlave = false;
            Type = FirmwareType.Master;
            DeviceType = FirmwareDeviceType.H8;
            if (count >= 3)
            {
                int value;
                // A piece that is not an integer, or that overflows int, yields 0 for that part
                // instead of throwing, so "1.x.3" gives 1.0.3.
                if (!int.TryParse(parts[0], out value))
                {
                    value = 0;
                }
                Major = value;
                if (!int.TryParse(parts[1], out value))
                {
                    value = 0;
                }
                Minor = value;
                if (!int.TryParse(parts[2], out value))
                {
                    value = 0;
                }
                Build = value;
            }

            // Role and device type are read only when a fourth piece exists, so "1.2.3" keeps the
            // Master and H8 defaults.
            if (count >= 4)
            {
                int len = ver.Length;
                int start = ver.IndexOf("(");
                int end = ver.IndexOf(")");

                // Only the first parenthesised text is read.
                if (start >= 0 && end >= 0 && start < end)
                {
                    // The text is cut from the original string rather than from the split pieces,
                    // so separators inside it such as '-' survive. Upper-casing makes the match
                    // case-insensitive. If the first ')' comes before the first '(', the role
                    // stays Master.
                    var locationDescription = ver.Substring(start + 1, end - (start + 1)).ToUpper();
                    if (locationDescription == "MASTER")
                    {
                        Type = FirmwareType.Master;
                    }
                    else if (locationDescription == "SLAVE")
                    {
                        Type = FirmwareType.Slave;
                    }
                    else if (locationDescription == "ENROLL")
                    {
                        Type = FirmwareType.Enro;
                    }
                    else if (locationDescription == "BOTH-MASTERSLAVE")
                    {
                        BothMasterSlave = true;
                        Type = FirmwareType.Master;
                    }
                    else
                    {
                        Type = FirmwareType.Unknown;
                    }
                }

	            // Three int.MaxValue parts mark an IO expander. The method returns before the
	            // device switch, so the fourth piece is not checked and any text there is
	            // accepted.
	            if (Major == int.MaxValue && Minor == int.MaxValue && Build == int.MaxValue)
	            {
					DeviceType = FirmwareDeviceType.IO_Expander;
		            return;
	            }

                // parts[3] must name a known device, in any letter case; anything else throws. For
                // "1.2.3 (Master) H16" the fourth piece is "Master", so the constructor throws.
                switch (parts[3].ToLower())
                {
                    case "h8":
                        {
                            DeviceType = FirmwareDeviceType.H8;
                            break;
                        }

                    case "h16":
                        {
                            DeviceType = FirmwareDeviceType.H16;
                            break;
                        }
                    case "oc8":
                        {
                            DeviceType = FirmwareDeviceType.OC8;
                            break;
                        }
                    case "oc16":
                        {
                            DeviceType = FirmwareDeviceType.OC16;
                            break;
                        }
                    case "alr":
                        {
                            DeviceType = FirmwareDeviceType.ALR;
                            break;
                        }
                    case "lr":
                        {
                            DeviceType = FirmwareDeviceType.LR;
                            break;
                        }

                    default:
                        {
                            throw new Exception("Could not determine firmware device type");
                        }
                }
            }
        }

        /// <summary>
        /// Only role Master adds " (Master)", and the both-roles flag then adds " (Slave)" after
        /// it. The Slave, Enro and Unknown roles add no role text. Example: 1.2.3, Master,
        /// both-roles, H16 gives "1.2.3 (Master) (Slave) (H16)".
        /// </summary>
        public override string ToString()
        {
            var result = Major + "." + Minor + "." + Build;
            if (Type == FirmwareType.Master)
            {
                result += " (Master)";
                if (BothMasterSlave)
                {
                    result += " (Slave)";
                }
            }
            
            switch (DeviceType)
            {
                case FirmwareDeviceType.H8:
                    {
                        result += " (H8)";
                        break;
                    }

                case FirmwareDeviceType.H16:
                    {
                        result += " (H16)";
                        break;
                    }
                case FirmwareDeviceType.ALR:
                {
                    result += " (ALR)";
                    break;

                }
                case FirmwareDeviceType.LR:
                {
                    result += " (LR)";
                    break;
                }

                // An IO expander discards the numbers and role text built so far and yields only
                // this fixed message.
                case FirmwareDeviceType.IO_Expander:
                    {
                        result = "No Firmware Installed (Site/Seceo Area Controller)";
                        break;
                    }
                case FirmwareDeviceType.OC16:
                {

                        result += " (OC16)";
                        break;
                    }
                case FirmwareDeviceType.OC8:
                {
                        result += " (OC8)";
                        break;
                    }

                // Reached for a DeviceType outside the named members, such as 0 in a default
                // struct, and appends its number.
                default:
                    {
                        result += "\\Unknown: " + DeviceType;
                        break;
                    }
            }

            return result;
        }

        /// <summary>
        /// Compares Major, then Minor, then Build, returning at the first difference. Role, flag
        /// and device type are ignored, so two different devices can compare as 0. Example: 1.10.0
        /// against 1.9.5 returns 1 because 10 is greater than 9.
        /// </summary>
        public int CompareTo(FirmwareVersion other)
        {
            if (Major > other.Major) return 1;
            if (Major < other.Major) return -1;
            if (Minor > other.Minor) return 1;
            if (Minor < other.Minor) return -1;
            if (Build > other.Build) return 1;
            if (Build < other.Build) return -1;
            return 0;
        }

        /// <summary>
        /// Several device types share one update file: LR shares with ALR, and OC8, OC16 and H16
        /// share another. IO_Expander and any unnamed value throw.
        /// </summary>
        public static FirmwareInfo GetPanelModel(FirmwareVersion.FirmwareDeviceType deviceType)
        {
            switch (deviceType)
            {
                case FirmwareDeviceType.H8:
                {
                    return new FirmwareInfo{
                        FirmwareUpdatePath = "Firmware\\Slave\\8 reader\\IO.enc",
                        DeviceType = "Intelligent Terminal (H8) FirmwareVersion"
                    };
                }

                case FirmwareDeviceType.LR:
                case FirmwareDeviceType.ALR:
                {
                    return new FirmwareInfo{
                        FirmwareUpdatePath = "Firmware\\Slave\\\\LR_16_reader\\IO_LR.enc",
                        DeviceType = "Low Rise / Seceo Pro (LR) FirmwareVersion"
                    };
                }

                case FirmwareDeviceType.OC16:
                case FirmwareDeviceType.OC8:
                case FirmwareDeviceType.H16:
                {
                        return new FirmwareInfo{
                        FirmwareUpdatePath = "Firmware\\Slave\\16 reader\\IO.enc",
                        DeviceType = "Enhanced Terminal (OC16) FirmwareVersion"
                    };
                }

                default:
                {
                        throw new Exception("Invalid Device Type");
                }
            }
        }
    }
}
