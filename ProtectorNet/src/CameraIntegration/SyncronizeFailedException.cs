/*
 * Carries the result of a sync run and the exception for a failed one; every constructor passes
 * the failure code through string.Format into a message template.
 */
using System;

namespace ProtectorNet.CameraIntegration
{
    public class SyncronizerResult
    {
        public Db.CameraIntegrator Integrator { get; set; }
        /// <summary>
        /// The GUID string stamped on every camera updated in that run.
        /// </summary>
        public string SyncId { get; set; }
    }

    public class SyncronizeFailedException:Exception
    {
        private const string defaultMessage = "Failed to syncronize with integrator. Error Code: {0}";

        public SyncronizeFailedException(string failureCode)
            : base(string.Format(defaultMessage, failureCode))
        {
        }

        /// <summary>
        /// message is a format string with the code as {0}, so literal braces in it must be
        /// doubled.
        /// </summary>
        public SyncronizeFailedException(string message, string failureCode)
            : base(string.Format(message, failureCode))
        {
        }

        public SyncronizeFailedException(string failureCode, Exception innerException)
            : base(string.Format(defaultMessage, failureCode), innerException)
        {
        }

        public SyncronizeFailedException(string message, string failureCode, Exception innerException)
            : base(string.Format(message, failureCode),  innerException)
        {
        }
    }
}
