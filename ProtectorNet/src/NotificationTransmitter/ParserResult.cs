/*
 * Holds a tree of named nodes: containers with children, and leaf values whose text is either
 * fixed or computed from an ExternalNotification, for example by a function that
 * ExpressionEvaluator.Evaluate returns.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.NotificationTransmitter
{
    public class ParserResult
    {
        public IList<Node> Nodes { get; set; }
        public ParserResult()
        {
            Nodes = new List<Node>();
        }

    }

    public abstract class Node
    {
        public string Name { get; set; }
    }

    public class ContainerNode: Node
    {
        public List<Node> Children { get; set; }
        public ContainerNode()
        {
            Children = new List<Node>();
        }
    }

    public class ValueNode: Node
    {
        string value = null;
        Func<ExternalNotification, string> valueExpression = null;
        /// <summary>
        /// True when the node was built from a fixed string; it decides which of the two fields
        /// Value reads.
        /// </summary>
        bool isSimple = false;

        public ValueNode(string name, string value)
        {
            Name = name;
            this.value = value;
            this.valueExpression = null;
            this.isSimple = true;
        }

        public ValueNode(string name, Func<ExternalNotification, string> value)
        {
            Name = name;
            this.value = null;
            this.valueExpression = value;
            this.isSimple = false;
        }

        /// <summary>
        /// A fixed value is returned without looking at the notification; otherwise the stored
        /// function is run again on every call.
        /// </summary>
        public string Value(ExternalNotification notification)
        {
            if (isSimple)
                return value;
            else
                return valueExpression(notification);
        }
    }
}
