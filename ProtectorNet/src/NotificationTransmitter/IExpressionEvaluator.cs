/*
 * Turns expression strings into per-notification text functions, and detects expressions.
 */
using System;

namespace ProtectorNet.NotificationTransmitter
{
    public interface IExpressionEvaluator
    {
        Func<ExternalNotification, string> Evaluate(string expression);
        bool IsExpression(string expression);
    }
}
