/*
 * Defines the shared base for commands the server sends to a panel. Each subclass supplies its
 * packet type, its expected success and failure reply types and whether an ID byte is carried.
 * ToServerCommand wraps those settings, together with the packets from GetPayloadData, into a
 * ServerCommand. The caller driving the command reports the outcome through MarkCommandAsSuccess
 * or MarkCommandAsFailed; each raises its own event and then CommandComplete. Properties marked
 * with InputParameterAttribute are read or written by reflection in SerializationOrder, and
 * SerializeObjectArray and DeserializeObjectArray pack such values as length-prefixed DataContract
 * XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
using ProtectorNet.Db;
using log4net;

using System.Data.Entity;

namespace ProtectorNet.CommServer
{
    public abstract class CommandBase: ICommand,IDisposable
    {
        /// <summary>
        /// Raised by MarkCommandAsSuccess just before CommandComplete.
        /// </summary>
        public event EventHandler<CommandSuccessfulEventArgs> CommandSuccessful;
        /// <summary>
        /// Raised after either outcome event, so a listener that only needs to know the command
        /// finished can subscribe here alone.
        /// </summary>
        public event EventHandler<CommandCompleteEventArgs> CommandComplete;
        /// <summary>
        /// Raised by MarkCommandAsFailed with the given reason, just before CommandComplete.
        /// </summary>
        public event EventHandler<CommandFailedEventArgs2> CommandFailed;

        public abstract byte CommandIdentifier { get; }

        /// <summary>
        /// Abstract so each subclass keeps its own storage. The base constructors assign it through
        /// this virtual setter, so a subclass override runs before the subclass constructor body.
        /// </summary>
        public abstract uint PanelId { get; set; }
        /// <summary>
        /// Only subclasses can set it, and the base class never assigns it.
        /// </summary>
        public string CommandId { get; protected set; }

        public abstract bool IsAcknowledgement { get; }

        public abstract bool RequiresReponse { get; }


        /// <summary>
        /// Null means no specific reply type is awaited for success. The value is handed unchanged
        /// to both ServerCommand and TablePacket.
        /// </summary>
        public abstract PanelPacketType? SuccessResponse { get; }


        public abstract PanelPacketType? FailedResponse { get; }

        public abstract ServerPacketType PacketType { get; }


        public abstract bool HasIDByte { get;  }

        /// <summary>
        /// One static logger is shared by every command type and is named after CommandBase, not
        /// the subclass.
        /// </summary>
        protected static readonly ILog log = LogManager.GetLogger(typeof(CommandBase));

        /// <summary>
        /// A null session leaves PanelId untouched, so a caller can set it later;
        /// StartEmergencyAlarmCommand's parameterless constructor relies on this.
        /// </summary>
        public CommandBase(IPanelSession associatedPanel)
        {
            if (associatedPanel != null)
            {
                PanelId = associatedPanel.PanelId;
            }

        }

        public CommandBase(uint panelId)
        {
            PanelId = panelId;
        }
        /// <summary>
        /// Builds the ServerCommand from this command's response settings and fills Packets from
        /// GetPayloadData for the given session. Subclasses therefore change the wire data only by
        /// overriding GetPayloadData.
        /// </summary>
        public virtual ServerCommand ToServerCommand(IPanelSession session)
        {
            return new ServerCommand(PanelId, PacketType, HasIDByte, SuccessResponse, FailedResponse) { Packets = GetPayloadData(session) };
        }

        /// <summary>
        /// The default is one TablePacket with no payload written here, which suits commands whose
        /// packet type alone carries the meaning.
        /// </summary>
        public virtual IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            // derive classes shall override this method
            TablePacket tp=new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse);
            return new List<TablePacket>() { tp };
        }

        /// <summary>
        /// Returns the values of InputParameterAttribute properties sorted by SerializationOrder,
        /// so index N matches the Nth attribute in that order. A property carrying two such
        /// attributes appears twice.
        /// </summary>
        private object[] GetInputParamValues()
        {
            var inputParamValues = new List<object>();
            foreach (var paramTuple in GetType().GetProperties()
                .Cast<PropertyInfo>()
                .SelectMany(pi => pi.GetCustomAttributes(typeof(InputParameterAttribute), true)
                    .Cast<InputParameterAttribute>().Select(att => new { Propery = pi, Order = att.SerializationOrder,att.ParamaterType })).OrderBy(a => a.Order))
            {
                //they are already in the right order
                var value = paramTuple.Propery.GetValue(this, null);
                inputParamValues.Add(value);
            }
            return inputParamValues.ToArray();
        }
        /// <summary>
        /// Reverse of GetInputParamValues: it writes inputParamaters[i] into the i-th marked
        /// property by SerializationOrder. The array must be at least as long as that list, or
        /// indexing throws IndexOutOfRangeException.
        /// </summary>
        private static void ProcessAndAssignParamaters(CommandBase command, object[] inputParamaters)
        {
            var paramTuples = command.GetType().GetProperties()
            .Cast<PropertyInfo>()
            .SelectMany(pi => pi.GetCustomAttributes(typeof(InputParameterAttribute), true)
                .Cast<InputParameterAttribute>().Select(att => new { Propery = pi, Order = att.SerializationOrder,att.ParamaterType }));
            int Index = 0;
            //make sure they are in the right order as per the propertyInfos
            foreach(var p in paramTuples.OrderBy(a=>a.Order))
            {
                // Reflection throws if the stored value's type does not fit the property.
                p.Propery.SetValue(command, inputParamaters[Index],null); //setems the jsonified/Serialized property values 
                Index++;
            }


        }

        /// <summary>
        /// Layout for each non-null item is a 4-byte length in BitConverter (machine) byte order,
        /// then the DataContract XML of that length. A 200-byte object gives 204 bytes. Null items
        /// write a zero length and no data, so every item keeps its slot.
        /// </summary>
        public static byte[] SerializeObjectArray(object[] data)
        {
            // One outer stream gathers every item. Each object is first written to its own
            // temporary stream, so its length is known before the prefix goes out.
            using (var MemStream = new MemoryStream())
            {
                foreach (var obj in data)
                {
                    if (obj != null)
                    {
                        // The serializer is built from the runtime type, but
                        // DeserializeObjectArray reads with the attribute's declared
                        // ParamaterType, so the two must match for a round trip.
                        var serializer = new DataContractSerializer(obj.GetType());
                        byte[] bytes; //serialize the oibject to an array
                        using (var oStream = new MemoryStream())
                        {
                            serializer.WriteObject(oStream, obj);
                            bytes = oStream.ToArray();
                        }

                        //now write size of the object
                        var lengthBytes = BitConverter.GetBytes(bytes.Length);
                        MemStream.Write(lengthBytes, 0, lengthBytes.Length);
                        //the the bytes
                        MemStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        var zeroLengthBytes = BitConverter.GetBytes(0);
                        MemStream.Write(zeroLengthBytes, 0, zeroLengthBytes.Length);
                    }


                }
                return MemStream.ToArray();
            }
        }
        /// <summary>
        /// Walks the blocks written by SerializeObjectArray and returns one slot per marked
        /// property in SerializationOrder. A slot stays null for a zero-length block or when the
        /// data ends first. For example, data for [null, obj] reads length 0 and moves to offset 4,
        /// then reads obj's length L and L bytes into result[1].
        /// </summary>
        private static object[] DeserializeObjectArray(Type commandType, byte[] rawData)
        {
            if (rawData == null)
                rawData = new byte[] { }; //let the rest of the code fill it in
            var paramTuples = commandType.GetProperties()
           .Cast<PropertyInfo>()
           .SelectMany(pi => pi.GetCustomAttributes(typeof(InputParameterAttribute), true)
               .Cast<InputParameterAttribute>().Select(att => new { Propery = pi, Order = att.SerializationOrder,att.ParamaterType })).OrderBy(a => a.Order).ToArray();
            var result = new object[paramTuples.Length];


            //now unserialize
            int currentPosition = 0;
            int ResultIndex = 0;
            // Each pass consumes 4 + length bytes. Empty or null input skips the loop and returns
            // all nulls.
            while (currentPosition < rawData.Length)
            {
                // Reads the prefix in BitConverter's machine byte order, the same order
                // SerializeObjectArray used to write it.
                var length = BitConverter.ToInt32(rawData , currentPosition);
                if (length > 0)
                {
                    // Copies out just this block, so the serializer sees only this object's XML.
                    var objectBytes = rawData.Skip(currentPosition + 4).Take(length).ToArray();

                    // The type comes from the property at the same position as the block, not from
                    // the data itself.
                    var serializer = new DataContractSerializer(paramTuples[ResultIndex].ParamaterType);
                    using (var ms = new MemoryStream(objectBytes))
                    {
                        result[ResultIndex] = serializer.ReadObject(ms);
                    }


                }
                // Moves past the 4-byte prefix and the data, for example from offset 0 to 204 for
                // a 200-byte block.
                currentPosition += length + 4;
                ResultIndex++;
            }




            return result;
        }
        /// <summary>
        /// Raises CommandFailed and then CommandComplete. Events with no subscribers are skipped by
        /// the null checks.
        /// </summary>
        public void MarkCommandAsFailed(string reason)
        {


            if (CommandFailed != null)
            {
                CommandFailed(this, new CommandFailedEventArgs2(reason));
            }
            if (CommandComplete != null)
            {
                CommandComplete(this, new CommandCompleteEventArgs());
            }
        }
        /// <summary>
        /// Raises CommandSuccessful and then CommandComplete. Events with no subscribers are
        /// skipped.
        /// </summary>
        public void MarkCommandAsSuccess()
        {

      

            if (CommandSuccessful != null)
            {
                CommandSuccessful(this, new CommandSuccessfulEventArgs());
            }
            if (CommandComplete != null)
            {
                CommandComplete(this, new CommandCompleteEventArgs());
            }
        }


        /// <summary>
        /// Clears each event's handlers, since RemoveHandlerFromEvent changes only a copy.
        /// </summary>
        public void Dispose()
        {
            RemoveHandlerFromEvent(CommandFailed);
            RemoveHandlerFromEvent(CommandSuccessful);
            RemoveHandlerFromEvent(CommandComplete);
            CommandFailed = null;
            CommandSuccessful = null;
            CommandComplete = null;

        }

        private void RemoveHandlerFromEvent<T>(EventHandler<T> eventObj) where T : EventArgs
        {
            if (eventObj != null)
            {
                foreach (var d in eventObj.GetInvocationList())
                {
                    eventObj-=(EventHandler<T>)d;
                }
            }
        }
    }
}
