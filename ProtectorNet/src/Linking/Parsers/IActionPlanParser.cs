/*
 * Turns a stored ActionPlan into its executable form.
 */
using System.ComponentModel.DataAnnotations;
using ProtectorNet.Db;

namespace ProtectorNet.Linking.Parsers
{
    public interface IActionPlanParser
    {
        IExecutableActionPlan Parse(ActionPlan actionPlan);
    }
}
