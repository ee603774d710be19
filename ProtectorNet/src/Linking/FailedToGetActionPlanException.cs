/*
 * Wraps a failure to load an action plan, keeping the plan record and the original exception as
 * the inner exception.
 */
using System;
using System.Net.Sockets;
using ProtectorNet.Db;
using ProtectorNet.Linking;

namespace ProtectorNet.Linking {
    public class FailedToGetActionPlanException : Exception {
        public ActionPlan ActionPlan { get; set; }

        public FailedToGetActionPlanException(ActionPlan ap, Exception ex)
            : base("Failed to get action plan", ex) {
            ActionPlan = ap;
        }
    }
}
