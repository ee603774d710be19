/*
 * Builds the command that sets a panel's clock to the current local standard time, packed as
 * binary coded decimal. GetPayloadData reads the UTC clock when it runs and shifts it either by a
 * TimeZone conversion or by ManualTimeOffset hours. It then takes off an hour while TimeZone
 * reports daylight saving. Finally it packs the date and time into an eight-byte payload in one
 * TablePacket.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.CommServer
{
    public class HeresYourNewTimeCommand : CommandBase
    {
        private uint panelId;
        private DateTime newTime;

        public override bool HasIDByte { get { return true; } }
        public override byte CommandIdentifier { get { return (byte)PacketType; } }
        public override bool IsAcknowledgement { get { return false; } }
        public override bool RequiresReponse { get { return true; } }
        public override PanelPacketType? SuccessResponse { get { return PanelPacketType.HeresYourNewTime_Ack; } }
        public override PanelPacketType? FailedResponse { get { return null; } }
        public override ServerPacketType PacketType { get { return ServerPacketType.HeresYourNewTime; } }
        public override uint PanelId { get { return panelId; } set { panelId = value; } }

        [InputParameter(typeof(DateTime), 1)]
        public DateTime NewTime {
            get {
                return newTime;
            }
            set {
                newTime = value;
            }
        }

        public TimeZoneInfo TimeZone { get; set; }
        public double? ManualTimeOffset { get; set; }

        public HeresYourNewTimeCommand(uint panelId) : base(panelId) {
            this.panelId = panelId;
        }

        public HeresYourNewTimeCommand(uint panelId, DateTime newTime, TimeZoneInfo tzInfo, double? manualTimeOffset) : base(panelId)
        {
            NewTime = newTime;
            TimeZone = tzInfo;
            this.panelId = panelId;
            ManualTimeOffset = manualTimeOffset;
        }

        public override IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // The clock is read each time the payload is built, so every call sends the time of
            // that call.
            var queryTime = DateTime.UtcNow;

            // With no manual offset, the UTC reading is converted into TimeZone. With an offset,
            // that many hours are added to UTC, so 14:00 UTC with an offset of -5 gives 09:00.
            if (!ManualTimeOffset.HasValue)
            {
                queryTime = TimeZoneInfo.ConvertTime(queryTime, TimeZone);
            }
            else
            {
                queryTime = queryTime.AddHours(ManualTimeOffset.Value);
            }

            // TimeZone is read here in both branches, so it must be set even when a manual offset
            // is given. This step turns daylight time back to standard time: 14:00 UTC in a UTC-5
            // zone that is on daylight time converts to 10:00 and is sent as 09:00.
            if(TimeZone.IsDaylightSavingTime(queryTime))
            {
                queryTime = queryTime.AddHours(-1);
            }
            
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);

            var year = queryTime.Year;
            var month = queryTime.Month;
            var day = queryTime.Day;
            var dayOfWeek = (int)queryTime.DayOfWeek;
            var hour = queryTime.Hour;
            var minute = queryTime.Minute;
            var seconds = queryTime.Second;

            // The clamps keep each field within two decimal digits before packing. The year keeps
            // only its last two digits, so 2024 becomes 24.
            if (year > 99)
            {
                year = year % 100; //trim off the first 2 digits of the year.
            }
            if (year < 0)
            {
                year = 0;
            }
            if (month < 1)
            {
                month = 1;
            }
            if (month > 12)
            {
                month = 1;
            }
            if (day < 1)
            {
                day = 1;
            }
            if (day > 31)
            {
                day = 1;
            }
            if (dayOfWeek > 6)
            {
                dayOfWeek = 0;
            }
            if (hour > 23)
            {
                hour = 0;
            }
            if (minute > 59)
            {
                minute = 0;
            }
            if (seconds > 59)
            {
                seconds = 0;
            }

            //convert to binary coded decimal for the panel. That's how it wants things.
            var payloadBytes = new byte[]
            {
                (byte)(((year / 10) << 4) + (year % 10)),
                (byte)(((month / 10) << 4) + (month % 10)),
                (byte)(((day / 10) << 4) + (day % 10)),
                (byte)dayOfWeek,
                (byte)(((hour / 10) << 4) + (hour % 10)),
                (byte)(((minute / 10) << 4) + (minute % 10)),
                (byte)(((seconds / 10) << 4) + (seconds % 10)),
                0x00
            };

            // The eight bytes are year, month, day, day of week, hour, minute, second and a
            // trailing zero. Each digit pair shares one byte, so 24 packs as 0x24, but the day of
            // week (0 for Sunday to 6 for Saturday) is sent as a plain byte.
            packet.InitPayloadBuffer(0, payloadBytes.Length);
            packet.SetPayload(payloadBytes);

            return new List<TablePacket> { packet };
        }
    }
}
