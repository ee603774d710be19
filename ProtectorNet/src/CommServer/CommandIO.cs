/*
 * Builds the outgoing command packets a comm server sends to a panel for door, input and relay
 * overrides, user disabling, the login time acknowledgement and table uploads. Each class fixes
 * its server packet type, the panel reply types it expects for success or failure, and its
 * acknowledgement and response flags. The classes that build their own payload override
 * GetPayloadData to turn their fields into one or more TablePackets for the given session. The
 * session's new-format, encryption and firmware details often change the bytes. Every
 * GetPayloadData here sizes a packet's buffer with InitPayloadBuffer before SetPayload copies the
 * finished bytes in. The table update commands set only identity and reply codes and pass the
 * prebuilt packets to UpdateTableCommandBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ProtectorNet.ByteTools;
using ProtectorNet.Db;

namespace ProtectorNet.CommServer
{
    /// <summary>
    /// Sends a user-control request that names a card by site code and card number, expecting reply
    /// type 0xC1 on success and 0xC2 on failure; GetPayloadData always returns exactly one packet.
    /// </summary>
    public class UserDisableCommand : CommandBase
    {
        /// <summary>
        /// Backing store for PanelId; the constructor also passes the same value to CommandBase,
        /// and the setter can change it afterwards.
        /// </summary>
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xC1; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0xC2; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UserControlCommand; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// The attribute marks SiteCode as a ushort input with the number 1; CardNumber below
        /// carries the number 2.
        /// </summary>
        [InputParameter(typeof(ushort), 1)]
        public ushort SiteCode
        {
            get;
            set;
        }

        [InputParameter(typeof(uint), 2)]
        public uint CardNumber
        {
            get;
            set;
        }

        /// <summary>
        /// The panel id goes both to the base constructor and to the local field that PanelId
        /// reads.
        /// </summary>
        public UserDisableCommand(uint panelId, ushort siteCode, uint cardNumber)
            : base(panelId)
        {
            this.panelId = panelId;
            this.SiteCode = siteCode;
            this.CardNumber = cardNumber;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            using (MemoryStream stream = new MemoryStream())
            {
                // Payload order is a leading byte 1, the site code as a short, the card number as
                // a uint, then a closing byte 1.
                ByteWriter.WriteTo<UserDisableCommand>(this, stream, false, (writer) =>
                    {
                        writer.WriteByte(1)
                            .WriteShort(this.SiteCode)
                            .WriteUInt(this.CardNumber)
                            .WriteByte(1);
                    });

                // The buffer is sized from the stream's length before the bytes are copied in, so
                // the packet holds exactly what was written.
                packet.InitPayloadBuffer(0, (int)stream.Length);
                packet.SetPayload(stream.ToArray());
            }

            return new List<TablePacket>() { packet };
        }
    }

    /// <summary>
    /// Overrides or resumes doors, one packet per door. Instances come only from the static
    /// factories because both constructors are protected. Only a success reply type, 0xD1, is
    /// named; FailedResponse is null.
    /// </summary>
    public class OverrideDoorCommand : CommandBase
    {
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.OverrideDoorTzMode2; }
        }

        private uint panelId;
        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xD1; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        /// <summary>
        /// Keyed by door index; each value decides which of the four payload shapes that door gets
        /// in GetPayloadData.
        /// </summary>
        public Dictionary<int, DoorOverrideDetails> OverrideDetails
        {
            get;
            protected set;
        }

        /// <summary>
        /// Both constructors take the dictionary as given; the factories below are what fill it.
        /// </summary>
        protected OverrideDoorCommand(IPanelSession panel, Dictionary<int, DoorOverrideDetails> overrideDetails)
            : base(panel)
        {
            this.OverrideDetails = overrideDetails;
        }

        protected OverrideDoorCommand(uint panelId, Dictionary<int, DoorOverrideDetails> overrideDetails)
            : base(panelId)
        {
            this.OverrideDetails = overrideDetails;
        }

        /// <summary>
        /// Each listed door gets OverrideEnabled false, which GetPayloadData writes as the resume
        /// form. A repeated door index makes Dictionary.Add throw ArgumentException, and an empty
        /// list gives a command that yields no packets.
        /// </summary>
        public static OverrideDoorCommand CreateResumeCommand(IPanelSession panel, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails() { OverrideEnabled = false });
            }

            return new OverrideDoorCommand(panel, overrideSettings);
        }

        /// <summary>
        /// Same as the session overload, but the command is keyed by a raw panel id.
        /// </summary>
        public static OverrideDoorCommand CreateResumeCommand(uint panelId, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails() { OverrideEnabled = false });
            }

            return new OverrideDoorCommand(panelId, overrideSettings);
        }

        /// <summary>
        /// A positive overrideTime makes GetPayloadData choose type 3. An overrideTime of 0 or less
        /// falls through to type 1, the same as an endless override, because AutoResumeOnNextTZ is
        /// false here.
        /// </summary>
        public static OverrideDoorCommand CreateTimedOverrideCommand(IPanelSession panel, DoorTimeZoneMode mode, int overrideTime, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails()
                {
                    OverrideEnabled = true,
                    Mode = mode,
                    OverideLength = overrideTime,
                    AutoResumeOnNextTZ = false
                });
            }

            return new OverrideDoorCommand(panel, overrideSettings);
        }

        /// <summary>
        /// OverideLength keeps its default of 0 and AutoResumeOnNextTZ is false, so each door is
        /// written with type 1.
        /// </summary>
        public static OverrideDoorCommand CreateEndlessOverrideCommand(IPanelSession panel, DoorTimeZoneMode mode, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails()
                {
                    OverrideEnabled = true,
                    Mode = mode,
                    AutoResumeOnNextTZ = false
                });
            }

            return new OverrideDoorCommand(panel, overrideSettings);
        }

        /// <summary>
        /// With no length and AutoResumeOnNextTZ true, each door is written with type 2.
        /// </summary>
        public static OverrideDoorCommand CreateAutoResumeOverrideCommand(IPanelSession panel, DoorTimeZoneMode mode, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails()
                {
                    OverrideEnabled = true,
                    Mode = mode,
                    AutoResumeOnNextTZ = true
                });
            }

            return new OverrideDoorCommand(panel, overrideSettings);
        }

        /// <summary>
        /// Panel-id overload of the endless override; it produces the same type 1 payloads.
        /// </summary>
        public static OverrideDoorCommand CreateEndlessOverrideCommand(uint panelId, DoorTimeZoneMode mode, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails()
                {
                    OverrideEnabled = true,
                    Mode = mode,
                    AutoResumeOnNextTZ = false
                });
            }

            return new OverrideDoorCommand(panelId, overrideSettings);
        }

        /// <summary>
        /// Panel-id overload of the auto-resume override; it produces the same type 2 payloads.
        /// </summary>
        public static OverrideDoorCommand CreateAutoResumeOverrideCommand(uint panelId, DoorTimeZoneMode mode, params int[] doorIndexes)
        {
            Dictionary<int, DoorOverrideDetails> overrideSettings = new Dictionary<int, DoorOverrideDetails>();
            foreach (int doorIndex in doorIndexes)
            {
                overrideSettings.Add(doorIndex, new DoorOverrideDetails()
                {
                    OverrideEnabled = true,
                    Mode = mode,
                    AutoResumeOnNextTZ = true
                });
            }

            return new OverrideDoorCommand(panelId, overrideSettings);
        }

        /// <summary>
        /// Builds one packet per dictionary key, in the dictionary's enumeration order, and each
        /// door gets its own stream.
        /// </summary>
        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            List<TablePacket> packets = new List<TablePacket>();

            foreach (int doorIndex in this.OverrideDetails.Keys)
            {
                TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
                using (MemoryStream stream = new MemoryStream())
                {
                    // ByteWriter is given this door's details rather than the command itself.
                    ByteWriter.WriteTo<DoorOverrideDetails>(OverrideDetails[doorIndex], stream, false, (writer) =>
                    {
                        //Type - First byte
                        writer.WriteByte(1);

                        // Resume form: after the leading 1 come 0, the door index, 0 and a zero
                        // short. Mode and length are not sent. Returning from the lambda ends only
                        // this door's payload.
                        if (!OverrideDetails[doorIndex].OverrideEnabled)
                        {
                            writer.WriteByte(0).WriteByte(doorIndex).WriteByte(0).WriteShort(0);
                            return;
                        }

                        byte type;

                        // A positive length takes precedence over auto-resume. For example, door 4
                        // with length 30 is written as 1, 3, 4, mode, 30. The same door with
                        // auto-resume and no length is 1, 2, 4, mode, 0. Without either, the type
                        // byte is 1.
                        if (OverrideDetails[doorIndex].OverideLength > 0)
                        {
                            type = 3;
                        }
                        else
                        {
                            if (OverrideDetails[doorIndex].AutoResumeOnNextTZ)
                            {
                                type = 2;
                            }
                            else
                            {
                                type = 1;
                            }
                        }

                        writer.WriteByte(type) //type
                            .WriteByte(doorIndex) //DoorIndex
                            .WriteByte((byte)OverrideDetails[doorIndex].Mode) //Mode
                            .WriteShort(type == 3 ? OverrideDetails[doorIndex].OverideLength : 0); //Override length
                    });

                    byte[] bytes = stream.ToArray();
                    packet.InitPayloadBuffer(0, bytes.Length);
                    packet.SetPayload(bytes);
                }

                packets.Add(packet);
            }

            return packets;
        }

        /// <summary>
        /// Because this is a struct, a default instance has OverrideEnabled false, length 0 and
        /// AutoResumeOnNextTZ false, which GetPayloadData writes as a resume.
        /// </summary>
        public struct DoorOverrideDetails
        {
            public bool AutoResumeOnNextTZ;
            public DoorTimeZoneMode Mode;
            public int OverideLength;
            public bool OverrideEnabled;
        }
    }

    /// <summary>
    /// One-way acknowledgement with no ID byte and no expected reply; its payload carries the
    /// current clock for the panel, packed as BCD.
    /// </summary>
    public class LoginAcknowledgeWithNewTimeCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return false; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return true; }
        }

        public override bool RequiresReponse
        {
            get { return false; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return null; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.Login_Ack_With_Time; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public DateTime NewTime
        {
            get;
            set;
        }

        /// <summary>
        /// GetPayloadData always calls IsDaylightSavingTime on this, even when ManualTimeOffset is
        /// set, so it must be non-null.
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get;
            set;
        }

        /// <summary>
        /// When set, this number of hours is added to UTC in place of the TimeZone conversion.
        /// </summary>
        public double? ManualTimeOffset
        {
            get;
            set;
        }

        public LoginAcknowledgeWithNewTimeCommand(uint panelId, DateTime newTime, TimeZoneInfo tzInfo, double? manualTimeOffset)
            : base(panelId)
        {
            this.NewTime = newTime;
            this.TimeZone = tzInfo;
            this.panelId = panelId;
            this.ManualTimeOffset = manualTimeOffset;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The clock that is sent is read here, when the payload is built.
                DateTime time = DateTime.UtcNow;

                if (!ManualTimeOffset.HasValue)
                {
                    time = TimeZoneInfo.ConvertTime(time, TimeZone);
                }
                else
                {
                    time = time.AddHours(this.ManualTimeOffset.Value);
                }

                // When the result falls in daylight saving time for TimeZone, one hour is taken
                // off, so the panel gets the standard-time reading. For example, 14:30 in summer
                // time is sent as 13:30.
                if (TimeZone.IsDaylightSavingTime(time))
                {
                    time = time.AddHours(-1);
                }

                int year = time.Year;
                int month = time.Month;
                int day = time.Day;
                int dow = (int)time.DayOfWeek;
                int hour = time.Hour;
                int min = time.Minute;
                int sec = time.Second;

                // Only the last two digits of the year are sent, so 2024 becomes 24.
                if (year > 99)
                {
                    year %= 100;
                }

                if (year < 0) { year = 0; }

                // These bounds keep every field within what one two-digit BCD byte can hold; an
                // out-of-range month or day falls back to 1, and an out-of-range hour, minute or
                // second falls back to 0.
                if (month < 1) { month = 1; }
                if (month > 12) { month = 1; }

                if (day < 1) { day = 1; }
                if (day > 31) { day = 1; }

                if (dow > 6) { dow = 0; }

                if (hour > 23) { hour = 0; }
                if (min > 59) { min = 0; }
                if (sec > 59) { sec = 0; }

                ByteWriter.WriteTo<LoginAcknowledgeWithNewTimeCommand>(this, stream, true, (writer) =>
                {
                    // Each field is packed as BCD, with tens in the high nibble and units in the
                    // low. For example, 24 gives (2 << 4) + 4 = 0x24 and 9 minutes gives 0x09. The
                    // weekday is written raw, 0 for Sunday to 6 for Saturday. One padding byte
                    // follows the seconds.
                    writer.WriteByte(((year / 10) << 4) + (year % 10))
                          .WriteByte(((month / 10) << 4) + (month % 10))
                          .WriteByte(((day / 10) << 4) + (day % 10))
                          .WriteByte(dow)
                          .WriteByte(((hour / 10) << 4) + (hour % 10))
                          .WriteByte(((min / 10) << 4) + (min % 10))
                          .WriteByte(((sec / 10) << 4) + (sec % 10))
                          .WritePadding(1, 0);

                    // Encrypted sessions append a uint that EncryptionHelper.CipherSessionNumber
                    // derives from the session id.
                    if (session.IsEncypted)
                    {
                        writer.WriteUInt(EncryptionHelper.CipherSessionNumber(session.SessionId));
                    }
                });

                // The packet is made only after the stream is complete, so its buffer matches the
                // finished payload length.
                TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
                byte[] bytes = stream.ToArray();
                packet.InitPayloadBuffer(0, bytes.Length);
                packet.SetPayload(bytes);

                return new List<TablePacket>() { packet };
            }
        }
    }

    /// <summary>
    /// Sends a relay bitmask that selects which relays to reset; it expects success reply 0xC0 and
    /// names no failure reply.
    /// </summary>
    public class ResetIORelayCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xC0; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.RelayCommand; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public bool ForDoor { get; set; }

        /// <summary>
        /// Zero-based relay numbers, each setting one bit of the mask. The two-argument constructor
        /// leaves this null.
        /// </summary>
        public byte[] RelayIndexs { get; set; }

        /// <summary>
        /// Without relay indexes, GetPayloadData returns an empty list unless RelayIndexs is
        /// assigned later.
        /// </summary>
        public ResetIORelayCommand(IPanelSession associatedPanel, bool forDoor)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.ForDoor = forDoor;
        }

        public ResetIORelayCommand(IPanelSession associatedPanel, bool forDoor, params byte[] relayIndexs)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.RelayIndexs = relayIndexs;
            this.ForDoor = forDoor;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            // Create a bit array to handle the single-bit bitwise stuff
            System.Collections.BitArray bits = new System.Collections.BitArray(64);

            // With no indexes, an empty list is returned and the packet made above is not used.
            if (this.RelayIndexs == null)
            {
                return new List<TablePacket>();
            }

            // An index of 64 or more makes BitArray.Set throw ArgumentOutOfRangeException. For
            // example, indexes 0 and 9 set the low bit of the first mask byte and bit 1 of the
            // second, giving 0x01, 0x02.
            foreach (byte i in this.RelayIndexs)
            {
                bits.Set(i, true);
            }

            // Create a byte array long enough to hold the bits plus two leading bytes
            byte[] bytes = new byte[(bits.Length / 8) + 2];

            // The array is always 64 / 8 + 2 = 10 bytes and unused tail bytes stay zero.
            // New-format door masks copy only the first 4 mask bytes, relays 0 to 31, after a
            // leading 4. Other new-format masks copy all 8 after a leading 3. The old format puts
            // 7 and 3 first, then the 8 mask bytes from offset 2.
            if (session.IsNewFormat)
            {
                if (ForDoor == true)
                {
                    // Convert the relay bitmask BitArray into a byte array
                    Array.Copy(BitArrayToByteArray(bits), 0, bytes, 1, 4);
                    bytes[0] = 4;
                }
                else
                {
                    // Convert the relay bitmask BitArray into a byte array
                    Array.Copy(BitArrayToByteArray(bits), 0, bytes, 1, 8);
                    bytes[0] = 3;
                }
            }
            else
            {
                // Convert the relay bitmask BitArray into a byte array
                Array.Copy(BitArrayToByteArray(bits), 0, bytes, 2, 8);
                bytes[0] = 7;
                bytes[1] = 3;
            }

            packet.InitPayloadBuffer(0, bytes.Length);
            packet.SetPayload(bytes);

            return new List<TablePacket>() { packet };
        }

        /// <summary>
        /// Rounds the bit count up to whole bytes, so 64 bits give 8. BitArray.CopyTo puts bit 0 in
        /// the lowest bit of the first byte.
        /// </summary>
        private byte[] BitArrayToByteArray(System.Collections.BitArray bits)
        {
            byte[] retVal = new byte[((bits.Length - 1) / 8) + 1];
            bits.CopyTo(retVal, 0);  // Fill retVal array with the bits in the BitArray
            return retVal;
        }
    }

    /// <summary>
    /// Table upload that passes the customer, session and prebuilt packets to
    /// UpdateTableCommandBase; this class fixes only the packet type and reply types 0x6E and 0x6F.
    /// </summary>
    public class UpdateIOHolidayGroupTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x6E; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x6F; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDeviceHgTable; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        /// <summary>
        /// associatedPanel is dereferenced for its PanelId, so a null session throws here.
        /// </summary>
        public UpdateIOHolidayGroupTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Same table-upload shape as the holiday group command, with its own packet type and reply
    /// types 0x7A and 0x7B.
    /// </summary>
    public class UpdateIOOutputHTZTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x7A; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x7B; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashOutputHtzTable; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public UpdateIOOutputHTZTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Same table-upload shape, here with the input table packet type and reply types 0x76 and
    /// 0x77.
    /// </summary>
    public class UpdateIOInputHTZTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x76; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x77; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashInputHtzTable; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public UpdateIOInputHTZTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Overrides a single input; it expects success reply 0xD6 and names no failure reply.
    /// </summary>
    public class OverrideIOInputCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xD6; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.OverrideInputTzMode2; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public InputOverrideType OverrideType
        {
            get;
            set;
        }

        public byte InputIndex
        {
            get;
            set;
        }

        /// <summary>
        /// This constructor leaves OverrideType at its default and InputIndex at 0; set both before
        /// the payload is built.
        /// </summary>
        public OverrideIOInputCommand(IPanelSession associatedPanel)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }

        public OverrideIOInputCommand(uint panelId, InputOverrideType overrideType, byte inputIndex)
            : base(panelId)
        {
            this.panelId = panelId;
            this.InputIndex = inputIndex;
            this.OverrideType = overrideType;
        }

        public OverrideIOInputCommand(IPanelSession associatedPanel, InputOverrideType overrideType, byte inputIndex)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.InputIndex = inputIndex;
            this.OverrideType = overrideType;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);
            byte[] payload;
            // The new format sends 1, type, index, and the old format puts 7 in front. For
            // example, type value 2 on input 5 gives 01 02 05 or 07 01 02 05.
            if (session.IsNewFormat)
            {
                payload = new byte[] { 0x01, (byte)OverrideType, InputIndex };
            }
            else
            {
                payload = new byte[] { 0x07, 0x01, (byte)OverrideType, InputIndex };
            }

            packet.InitPayloadBuffer(0, payload.Length);
            packet.SetPayload(payload);

            return new List<TablePacket>() { packet };
        }
    }

    /// <summary>
    /// Returns one relay to normal; it shares its packet type and success reply 0xD0 with
    /// OverrideIORelayCommand.
    /// </summary>
    public class ResumeIORelayCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xD0; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.OverrideRelay2; }
        }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        public byte RelayIndex
        {
            get;
            set;
        }

        /// <summary>
        /// RelayIndex stays 0 unless it is set before the payload is built.
        /// </summary>
        public ResumeIORelayCommand(IPanelSession associatedPanel)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
        }

        public ResumeIORelayCommand(IPanelSession associatedPanel, byte relayIndex)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.RelayIndex = relayIndex;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            // The payload is 1, 2, then the relay index. 0x40 is added when the panel's firmware
            // device type is TDM or is not a defined FirmwareDeviceType value. For example, relay
            // 5 is sent as 0x45 on such a panel and as 0x05 otherwise. The sum is cast to byte, so
            // indexes of 0xC0 or more wrap.
            byte[] payload = new byte[] { 0x01, 0x02, (byte)(RelayIndex + ((session.PanelModel.FirmwareDeviceType == FirmwareVersion.FirmwareDeviceType.TDM || !Enum.IsDefined(typeof(FirmwareVersion.FirmwareDeviceType), session.PanelModel.FirmwareDeviceType)) ? 0x40 : 0x00)) };

            packet.InitPayloadBuffer(0, payload.Length);
            packet.SetPayload(payload);

            return new List<TablePacket>() { packet };
        }
    }

    /// <summary>
    /// Drives one relay into an override mode. Unlike ResumeIORelayCommand, the 0x40 offset here
    /// follows ForDoor rather than the firmware type.
    /// </summary>
    public class OverrideIORelayCommand : CommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0xD0; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return null; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.OverrideRelay2; }
        }

        public override uint PanelId
        {
            get { return this.panelId; }
            set { this.panelId = value; }
        }

        public byte RelayIndex
        {
            get;
            set;
        }

        public bool ForDoor
        {
            get;
            set;
        }

        public NewRelayOverrideModes OverrideMode
        {
            get;
            set;
        }

        /// <summary>
        /// This constructor leaves OverrideMode at its default and RelayIndex at 0.
        /// </summary>
        public OverrideIORelayCommand(IPanelSession associatedPanel, bool forDoor)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.ForDoor = forDoor;
        }

        public OverrideIORelayCommand(IPanelSession associatedPanel, NewRelayOverrideModes overrideMode, byte relayIndex, bool forDoor)
            : base(associatedPanel)
        {
            this.panelId = associatedPanel.PanelId;
            this.RelayIndex = relayIndex;
            this.OverrideMode = overrideMode;
            this.ForDoor = forDoor;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            TablePacket packet = new TablePacket(this.PanelId, this.PacketType, this.SuccessResponse, this.FailedResponse, 1);

            byte[] payload;
            // The new format is 1, mode, relay info, where door relays add 0x40 to the index, so
            // door relay 3 becomes 0x43. The byte addition wraps for indexes of 0xC0 and up.
            if (session.IsNewFormat)
            {
                byte relayInfo = this.RelayIndex;
                if (this.ForDoor)
                {
                    relayInfo += 0x40;
                }
                payload = new byte[] { 0x01, (byte)OverrideMode, relayInfo };
            }
            else
            {
                // The old format carries only on or off: 7, 1, then 1 for On and 0 for any other
                // mode, then the raw relay index. ForDoor plays no part in this branch.
                payload = new byte[] { 0x07, 0x01, (byte)(this.OverrideMode == NewRelayOverrideModes.On ? 0x01 : 0x00), this.RelayIndex };
            }

            packet.InitPayloadBuffer(0, payload.Length);
            packet.SetPayload(payload);

            return new List<TablePacket>() { packet };
        }
    }

    /// <summary>
    /// Same table-upload shape, for the output table packet type, with reply types 0x78 and 0x79.
    /// </summary>
    public class UpdateIOOutputTZTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x78; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x79; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashOutputTzTable; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public UpdateIOOutputTZTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Same table-upload shape, for the input table packet type, with reply types 0x74 and 0x75.
    /// </summary>
    public class UpdateIOInputTZTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x74; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x75; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashInputTzTable; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public UpdateIOInputTZTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }

    /// <summary>
    /// Same table-upload shape, for the device config bundle packet type, with reply types 0x6A and
    /// 0x6B.
    /// </summary>
    public class UpdateIODeviceConfigBundleTableCommand : UpdateTableCommandBase
    {
        private uint panelId;
        public override bool HasIDByte
        {
            get { return true; }
        }

        public override byte CommandIdentifier
        {
            get { return (byte)PacketType; }
        }

        public override bool IsAcknowledgement
        {
            get { return false; }
        }

        public override bool RequiresReponse
        {
            get { return true; }
        }

        public override PanelPacketType? SuccessResponse
        {
            get { return (PanelPacketType)0x6A; }
        }

        public override PanelPacketType? FailedResponse
        {
            get { return (PanelPacketType)0x6B; }
        }

        public override ServerPacketType PacketType
        {
            get { return ServerPacketType.UpdateFlashDeviceCfgBundleTable; }
        }

        public override uint PanelId
        {
            get { return panelId; }
            set { panelId = value; }
        }

        public UpdateIODeviceConfigBundleTableCommand(Customer customer, IPanelSession associatedPanel, IEnumerable<TablePacket> data)
            : base(customer, associatedPanel, data)
        {
            this.panelId = associatedPanel.PanelId;
        }
    }
}
