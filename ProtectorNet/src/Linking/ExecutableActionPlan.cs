/*
 * Describes a runnable plan: its identifiers and name, the first node of its action tree and the
 * variables used to seed a run.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Linking
{
	public class ExecutableActionPlan : IExecutableActionPlan
	{
		public int Id { get; private set; }
		public int CustomerId { get; private set; }
		public int PartitionId { get; private set; }
        public Guid TenantId { get; set; }
		public IExecutableAction StartingAction { get; private set; }
		public string Name { get; private set; }
		
		public Dictionary<string, object> InitialVariables { get; set; }

		internal ExecutableActionPlan(int id, int customerId, int partitionId, string name, Dictionary<string, object> initialVariables, IExecutableAction startingAction)
		{
			Name = name;
			StartingAction = startingAction;
			CustomerId = customerId;
			PartitionId = partitionId;
			Id = id;

			// A null dictionary becomes an empty one. TenantId is not set here and is left for
			// callers to assign.
			InitialVariables = initialVariables ?? new Dictionary<string, object>();
		}
	}
}
