using Jint;
using System;

namespace ProtectorNet.Linking.Parsers {
    public class InvalidActionPlanDefinitionException : Exception {
        public InvalidActionPlanDefinitionException(string message) : base(message) { }
        /// <summary>
        /// Passes ex on as InnerException, keeping the original error's stack trace.
        /// </summary>
        public InvalidActionPlanDefinitionException(string message, Exception ex) : base(message, ex) { }
    }
}
