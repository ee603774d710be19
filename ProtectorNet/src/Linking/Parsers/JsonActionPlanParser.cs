/*
 * Turns a stored action plan's JSON text into a tree of executable actions. Parse(ActionPlan)
 * reads the plan's Contents through a StringReader into Newtonsoft.Json, which fills the nested
 * JSONActionDoc and JSONAction classes. ParseFromJsonDefinition converts the root node with
 * GetExecutableAction, and ParseRecursively then walks its Then, Fail and Always branches
 * depth-first, converting each child the same way. The finished tree is wrapped in an
 * ExecutableActionPlan, together with the document's InitVar dictionary and the plan's id,
 * customer, partition and name. Any exception raised along this path reaches callers as an
 * InvalidActionPlanDefinitionException.
 */
namespace ProtectorNet.Linking.Parsers
{
    using log4net;
    using Newtonsoft.Json;
    using ProtectorNet.Linking.Actions;
    using ProtectorNet.Db;
    using System;
    using System.Collections.Generic;
    using System.IO;

    
    /// <summary>
    /// Parser takes action plan JSON string and converts it into executable format
    /// </summary>
    public class JsonActionPlanParser : IActionPlanParser
    {
        /// <summary>
        /// Top-level shape of the JSON document: one root Action plus an InitVar object, with
        /// properties matched by name during deserialization.
        /// </summary>
        public class JSONActionDoc
        {
            /// <summary>
            /// Root of the action tree; if it is missing or null, ParseFromJsonDefinition throws
            /// before any action is built.
            /// </summary>
            public JSONAction Action { get; set; }
            /// <summary>
            /// These values are handed unchanged to ExecutableActionPlan. With Newtonsoft's default
            /// handling, nested JSON objects and arrays arrive as JObject and JArray, and numbers
            /// arrive as long or double rather than as typed values.
            /// </summary>
            public Dictionary<string, object> InitVar {get;set;}

            /// <summary>
            /// Creating the dictionary up front means a document with no InitVar property still
            /// yields an empty dictionary rather than null.
            /// </summary>
            public JSONActionDoc()
            {
                InitVar = new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// One node of the action tree; it names its action type and may carry up to three child
        /// nodes.
        /// </summary>
        public class JSONAction
        {
            /// <summary>
            /// Compared with the case labels in GetExecutableAction by exact, case-sensitive string
            /// match, so "ping" is rejected as unknown.
            /// </summary>
            public string _Type { get; set; }
            /// <summary>
            /// Passed unchanged to the action's constructor, and null when the JSON omits it.
            /// </summary>
            public Dictionary<string,object> Parameters { get; set; }
            /// <summary>
            /// Null when absent; GetExecutableAction turns null into -1.
            /// </summary>
            public int? TimeOut { get; set; }
            /// <summary>
            /// ParseRecursively converts Then, Fail and Always into the matching properties of the
            /// executable action, so each level of nesting in the JSON becomes one level of
            /// recursion there.
            /// </summary>
            public JSONAction Then { get; set; }
            public JSONAction Fail { get; set; }
            public JSONAction Always { get; set; }
        }

        /// <summary>
        /// The plan's Contents string is read as JSON, while Name, Id, CustomerId and PartitionId
        /// are carried through to the result without inspection.
        /// </summary>
        public IExecutableActionPlan Parse(ActionPlan actionPlan)
        {
            using (StringReader parseFrom = new StringReader(actionPlan.Contents))
            {
                return Parse(actionPlan.Name,actionPlan.Id, actionPlan.CustomerId,actionPlan.PartitionId,parseFrom);
            }
        }

        /// <summary>
        /// Everything from reading the JSON to building the tree runs inside the try. Malformed
        /// JSON, a missing root action and an unknown _Type therefore all reach the caller as
        /// InvalidActionPlanDefinitionException, with the original message and the original
        /// exception as the inner exception.
        /// </summary>
        private IExecutableActionPlan Parse(string name, int actionId, int customerId, int partitionId, StringReader parseFrom)
        {
            try
            {
                using (JsonReader jsonReader = new JsonTextReader(parseFrom))
                {
                    // A default JsonSerializer applies no custom converters, and JSON properties
                    // with no matching C# property are ignored rather than rejected.
                    var serializer = new JsonSerializer();
                    JSONActionDoc actionDoc = serializer.Deserialize<JSONActionDoc>(jsonReader);

                    return ParseFromJsonDefinition(name, actionId, customerId, partitionId, actionDoc);
                }
            }
            catch (Exception ex)
            {
                throw new InvalidActionPlanDefinitionException(ex.Message, ex);
            }
        }

        

        /// <summary>
        /// Rejects a document without a root action before building anything, then builds the root
        /// and lets ParseRecursively attach its descendants in place.
        /// </summary>
        private IExecutableActionPlan ParseFromJsonDefinition(string name, int actionId,int customerId,int partitionId, JSONActionDoc parseFrom)
        {
            var rootAction = parseFrom.Action;
            if (rootAction == null)
            {
                throw new System.InvalidOperationException("No starting action defined");
            }
            IExecutableAction action = GetExecutableAction(rootAction);
            // This must run after the root exists because it assigns children onto the executable
            // object. For example, a root Ping whose Then is a Log whose Fail is an Email produces
            // Ping.Then = Log and Log.Fail = Email.
            this.ParseRecursively(action, rootAction);
            // The argument order here differs from this method's parameters: id, customer and
            // partition come first, then the name, then InitVar and the root.
            return new ExecutableActionPlan(actionId,customerId,partitionId,name,parseFrom.InitVar, action);
        }

        /// <summary>
        /// Each branch is built with GetExecutableAction and recursed into at once, so the whole
        /// subtree under Then is finished before Fail is examined, and Fail before Always. A node
        /// with no branches ends the recursion.
        /// </summary>
        private void ParseRecursively(IExecutableAction action, JSONAction jsonAction)
        {
            if (jsonAction.Then != null)
            {
                action.Then = this.GetExecutableAction(jsonAction.Then);
                this.ParseRecursively(action.Then, jsonAction.Then);
            }
            if (jsonAction.Fail != null)
            {
                action.Fail = this.GetExecutableAction(jsonAction.Fail);
                this.ParseRecursively(action.Fail, jsonAction.Fail);
            }
            if (jsonAction.Always != null)
            {
                action.Always = this.GetExecutableAction(jsonAction.Always);
                this.ParseRecursively(action.Always, jsonAction.Always);
            }
        }

        /// <summary>
        /// Maps a node's _Type to its action class, passes the node's Parameters to the
        /// constructor, sets Timeout, and returns the result of ToExecutable.
        /// </summary>
        private IExecutableAction GetExecutableAction(JSONAction actionDef)
        {
            // Holds the node's own Parameters dictionary, which may be null.
            var globalVariables = actionDef.Parameters;
            IExecutableAction executableAction = null;
            // Some constructors take a second argument, which is passed as null in every case
            // here.
            switch (actionDef._Type)
            {
                case "Ping":
                    // The same ?? -1 pattern repeats in every case: a node without TimeOut gets
                    // -1, while an explicit value such as 30 is used as given.
                    executableAction = new PingAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "Log":
                    executableAction = new LogAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "SetVariable":
                    executableAction = new SetVariableAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "Timer":
                    executableAction = new TimerAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "Email":
                    executableAction = new EmailAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "HttpRequest":
                    executableAction = new HttpRequestAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "Each":
                    executableAction = new EachAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "OverrideDoor":
                    executableAction = new OverrideDoorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ResumeDoor":
                    executableAction = new ResumeDoorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "PulseDoor":
                    executableAction = new PulseDoorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "OverrideFloor":
                    executableAction = new OverrideFloorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ResumeFloor":
                    executableAction = new ResumeFloorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "OverrideInput":
                    executableAction = new OverrideInputAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WakeOnLan":
                    executableAction = new WakeOnLanAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "DoorCrisisLevel":
                    executableAction = new DoorCrisisLevelAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "OverrideOutput":
                    executableAction = new OverrideOutputAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "UpdatePanels":
                    executableAction = new UpdatePanelsAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "DisconnectPanel":
                    executableAction = new DisconnectPanelAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "SetUsersAPB":
                    executableAction = new SetUsersAPBAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ResetSitesAPB":
                    executableAction = new ResetSitesAPBAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ResetUsersAPB":
                    executableAction = new ResetUsersAPBAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "DisableUser":
                    executableAction = new DisableUserAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "StopEmergencyAlarm":
                    executableAction = new StopEmergencyAlarmAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WaitForDoor":
                    executableAction = new WaitForDoorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WaitForInput":
                    executableAction = new WaitForInputAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WaitForOutput":
                    executableAction = new WaitForOutputAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WaitForFloor":
                    executableAction = new WaitForFloorAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WaitForReader":
                    executableAction = new WaitForReaderAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "WaitForReaderWithAPG":
                    executableAction = new WaitForReaderWithAPGAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "StartEmergencyAlarm":
                    executableAction = new StartEmergencyAlarmAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "UserInGroup":
                    executableAction = new UserInGroupAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "If":
                    executableAction = new IfAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "DWAuth":
                    executableAction = new DWAuthAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "SMSTwilio":
                    executableAction = new SMSTwilioAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "SMSClickatell":
                    executableAction = new SMSClickatellAction(globalVariables, null) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "PlaySound":
                    executableAction = new PlaySoundAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "StopSound":
                    executableAction = new StopSoundAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ExecuteReader":
                    executableAction = new ExecuteReaderAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "StopReader":
                    executableAction = new StopReaderAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ConvertToBase64":
                    executableAction = new ConvertToBase64Action(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ConvertFromBase64":
                    executableAction = new ConvertFromBase64Action(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                case "ConvertToMD5Hash":
                    executableAction = new ConvertToMD5HashAction(globalVariables) { Timeout = actionDef.TimeOut ?? -1 }.ToExecutable();
                    break;
                default:
                    // A null or unrecognised _Type lands here. For example, "Pingg" gives "Unknown
                    // Action Pingg", which Parse rewraps as InvalidActionPlanDefinitionException.
                    throw new Exception(string.Format("Unknown Action {0}", actionDef._Type));
            }

            return executableAction;
        }
    }
}
