/*
 * Describes the outcome of running an action as exactly one of three states: success, error or
 * canceled. Instances come only from the static factories because the constructor is private. Each
 * factory fixes IsSuccessful, IsCanceled and ErrorResult together so they never contradict each
 * other. A factory can optionally attach an IActionResult payload, or a set of branch results for
 * a success. After creation only ErrorIsSilent can still be changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProtectorNet.Linking.Actions
{
    public class ActionResult 
    {
        
        public bool IsSuccessful
        {
            get;
            private set;
        }
        
        public Exception ErrorResult
        {
            get;
            private set;
        }
        
        public bool IsCanceled
        {
            get;
            private set;
        }

        public IActionResult Result
        {
            get;
            private set;
        }

        public IEnumerable<IActionResult> Branches
        {
            get;
            private set;
        }

        /// <summary>
        /// This is the only property settable from outside after construction, so callers can flag
        /// an error result as silent once it has been built.
        /// </summary>
        public bool ErrorIsSilent { get; set; }

        /// <summary>
        /// Returns false both when Branches is null and when it is empty. For example,
        /// SuccessWithBranching() with no arguments stores an empty array, which gives false.
        /// Count() walks the whole sequence, so a lazy sequence is enumerated here.
        /// </summary>
        public bool HasBranches
        {
            get {
                return Branches != null && Branches.Count() > 0;
            }
        }

        /// <summary>
        /// The constructor is private so that every instance goes through a factory that sets the
        /// three status flags consistently.
        /// </summary>
        private ActionResult()
        {

        }

        /// <summary>
        /// Canceled and Error results both have IsSuccessful false. Callers tell them apart by
        /// IsCanceled, or by ErrorResult being null for a cancel.
        /// </summary>
        public static ActionResult Canceled()
        {
            return new ActionResult
            {
                IsCanceled = true,
                ErrorResult = null,
                IsSuccessful=false,
            };
        }

        public static ActionResult Canceled(IActionResult ar)
        {
            return new ActionResult
            {
                IsCanceled = true,
                ErrorResult = null,
                IsSuccessful=false,
                Result = ar
            };
        }

        public static ActionResult Error(Exception ex)
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult = ex,
                IsSuccessful=false,
            };
        }

        /// <summary>
        /// Wraps the message in a plain Exception so that ErrorResult is never null for an error
        /// built from text.
        /// </summary>
        public static ActionResult Error(String message)
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult = new Exception(message),
                IsSuccessful = false,
            };
        }

        public static ActionResult Error(Exception ex, IActionResult ar)
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult = ex,
                IsSuccessful = false,
                Result = ar
            };
        }

        public static ActionResult Error(String message, IActionResult ar)
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult = new Exception(message),
                IsSuccessful = false,
                Result = ar
            };
        }

        public static ActionResult Success()
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult=null,
                IsSuccessful=true,
            };
        }

        public static ActionResult Success(IActionResult ar)
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult = null,
                IsSuccessful = true,
                Result=ar
            };
        }

        /// <summary>
        /// The params array is stored as Branches as given, and Result stays null. Passing no
        /// arguments produces a success that has no branches.
        /// </summary>
        public static ActionResult SuccessWithBranching(params IActionResult[] branchingLastResults)
        {
            return new ActionResult
            {
                IsCanceled = false,
                ErrorResult = null,
                IsSuccessful=true,
                Branches = branchingLastResults
            };
        }
    }
}
