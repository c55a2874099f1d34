/*
 * Contract for a named profile with a guid that holds queries and actions, loads current settings
 * and converts to and from PsMetadata.
 */
using System.Collections.Generic;

namespace Melreren.AlvaDex
{
    internal interface IPSProfile
    {
        string Name { get; set; }
        string Guid { get; set; }
        IList<IPSQuery> Queries { get; set; }
        List<IPSAction> Actions { get; set; }
        void Delete();
        void LoadCurrentSettings();
        PsMetadata Serialize();
        void Deserialize(PsMetadata metadata);
    }
}
