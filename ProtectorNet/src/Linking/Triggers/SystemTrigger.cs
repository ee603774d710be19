using System;


namespace ProtectorNet.Linking.Triggers
{
	///<summary>
	/// Trigger logic for System level events
	///</summary>
	public class SystemTrigger
	{
		///<summary>
		/// DbID
		///</summary>
		public int AdminId { get; set; }

		///<summary>
		/// User First Name
		///</summary>
		public string AdminFirstName { get; set; }

		///<summary>
		/// User Last Name
		///</summary>
		public string AdminLastName { get; set; }

		/// <summary>
		/// Set in UTC at construction in both constructors, so it records when the trigger object
		/// was created.
		/// </summary>
		public DateTime StartedOn { get; set; }

		public SystemTrigger(IAdminSession session)
		{
			AdminId = session.AdministratorId;
			AdminFirstName = session.FirstName;
			AdminLastName = session.LastName;
		    StartedOn = DateTime.UtcNow;
		}

        /// <summary>
        /// Leaves the admin fields at defaults, AdminId 0 and names null, for system events with no
        /// logged-in administrator.
        /// </summary>
        public SystemTrigger()
        {
            StartedOn = DateTime.UtcNow;
        }
	}
}
