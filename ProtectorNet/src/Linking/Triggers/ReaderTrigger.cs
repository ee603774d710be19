using ProtectorNet.CommServer;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Triggers
{
	///<summary>
	/// Additional trigger criteria specific to readers
	///</summary>
	public class ReaderTrigger : DeviceTriggerBase
	{
		///<summary>
		/// Actual event state type
		///</summary>
		public ReaderTriggers TriggerType { get; set; }


		///<summary>
		/// Card holder first name
		///</summary>
		public string UserFirstName {get;set;}

		///<summary>
		/// Card holder last name
		///</summary>
		public string UserLastName { get; set; }

		///<summary>
		/// Card holder DbId
		///</summary>
		public int? UserId { get; set; }

		///<summary>
		/// Card number
		///</summary>
		public int? UserCardNumber { get; set; }

		///<summary>
		/// Card SiteCode
		///</summary>
		public int? UserSiteCode { get; set; }

		///<summary>
		/// Card DbId
		///</summary>
		public int? UserCardId { get; set; }

		///<summary>
		/// Door Db key
		///</summary>
		public int DoorId { get; set; }

		///<summary>
		/// Door Index
		///</summary>
		public int DoorIndex { get; set; }

		///<summary>
		/// Door Name
		///</summary>
		public string DoorName { get; set; }

		///<summary>
		/// Elevator Db key
		///</summary>
		public int ElevatorId { get; set; }

		///<summary>
		/// Elevator Name
		///</summary>
		public string ElevatorName { get; set; }

		///<summary>
		/// Camera identifier on Surveillance linked to this event
		///</summary>
		public int? CameraDeviceId { get; set; }

		///<summary>
		/// Provider type of the camera(s) linked to this event
		///</summary>
		public string CameraDeviceType { get; set; }

		public string CameraTime { get; set; }

		/// <summary>
		/// Fills door fields from the given door; when door is null, DoorId and DoorIndex stay 0
		/// and DoorName stays null, and all elevator fields stay unset.
		/// </summary>
		public ReaderTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, ReaderTriggers triggerType, Door door, User user = null, Card card = null)
            : base(panelSession, deviceId, deviceIndex, deviceName)
		{
			DeviceType = ProtectorNet.Db.TriggerType.Reader;
			TriggerType = triggerType;

            if (door != null)
		    {
		        DoorId = door.Id;
                DoorIndex = door.IndexOnPanel;
                DoorName = door.Name;
		    }


			// User fields stay null when no user is supplied, so a card read with an unknown
			// holder still yields a trigger.
			if (user != null)
			{
				UserFirstName = user.FirstName;
				UserLastName = user.LastName;
				UserId = user.Id;
			}

			// Card fields are filled independently of user, so a card can be present without a
			// holder and the reverse.
			if (card != null)
			{
				UserCardId = card.Id;
				UserCardNumber = card.CardNumber;
				UserSiteCode = card.SiteCode;
			}
		}

        /// <summary>
        /// Elevator variant of the reader trigger; door fields stay 0 or null, so DoorId of 0
        /// alongside a nonzero ElevatorId marks an elevator reader.
        /// </summary>
        public ReaderTrigger(IPanelSession panelSession, int deviceId, int deviceIndex, string deviceName, ReaderTriggers triggerType, Elevator elevator, User user = null, Card card = null)
            : base(panelSession, deviceId, deviceIndex, deviceName)
        {
            DeviceType = ProtectorNet.Db.TriggerType.Reader;
            TriggerType = triggerType;

            if (elevator != null)
            {
                ElevatorId = elevator.Id;
                ElevatorName = elevator.Name;
            }


            if (user != null)
            {
                UserFirstName = user.FirstName;
                UserLastName = user.LastName;
                UserId = user.Id;
            }

            if (card != null)
            {
                UserCardId = card.Id;
                UserCardNumber = card.CardNumber;
                UserSiteCode = card.SiteCode;
            }
        }
	}
}
