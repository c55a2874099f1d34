/*
 * Contracts for an action: its type (name and guid), its PsMetadata, running it, and converting it
 * to and from PsMetadata.
 */
namespace Melreren.AlvaDex
{
    internal interface IPSActionType
    {
        string Name { get; set; }
        string Guid { get; set; }
    }

    internal interface IPSAction
    {
        IPSActionType ActionType { get; set; }
        PsMetadata MetaData { get; set; }
        void DoIt();
        PsMetadata Serialise();
        void Deserialise(PsMetadata metadata);
    }
}
