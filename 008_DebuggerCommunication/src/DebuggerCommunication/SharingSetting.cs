/*
 * Combinable flags with values 1, 2 and 4; All ORs them to 7, and 0 has no name.
 */
using System;

namespace SolvaVex.CloudDebugger.Protocol
{
    [Flags]
    public enum SharingSetting
    {
        PublicAnyoneWithLink = 1,
        Organizational = 2,
        PrivateSpecificPeople = 4,
        All = PublicAnyoneWithLink | Organizational | PrivateSpecificPeople
    }
}
