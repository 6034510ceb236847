/*
 * Derives from ParameterGroupReceivedContext without adding any members.
 */
using System.Data.Common;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public class ParameterGroupUpdateContext : ParameterGroupReceivedContext
    {
    }
}
