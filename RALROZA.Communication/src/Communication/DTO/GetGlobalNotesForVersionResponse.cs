/*
 * Reply carrying a status, the echoed protocol id and session, and concrete lists of global notes
 * (tag 4) and note ranges (tag 5) behind interface properties. It has only a parameterless
 * constructor, so senders fill it through the setters.
 */
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;

namespace Communication.DTO;

[ProtoContract]
public class GetGlobalNotesForVersionResponse : IGetGlobalNotesForVersionResponse, IResponsePattern, IRequestPattern, ITerminalRequest
{
    public GetGlobalNotesForVersionResponse() { }

    [ProtoMember(1)]
    public StatusCode Status { get; set; }

    [ProtoMember(2)]
    public int ProtocolId { get; set; }

    [ProtoMember(3)]
    public Guid SessionRef { get; set; }

    [ProtoMember(4)]
    public List<GlobalNote> _Notes { get; set; }

    public IEnumerable<IGlobalNote> Notes
    {
        // A null list reads as null. Otherwise the getter returns a lazy filtered view over the
        // live list.
        get => _Notes?.OfType<IGlobalNote>();
        // Null becomes an empty list, and items that are not GlobalNote are dropped. Ranges below
        // follows the same rule for GlobalNoteRange.
        set => _Notes = value == null ? new List<GlobalNote>() : value.OfType<GlobalNote>().ToList();
    }

    [ProtoMember(5)]
    public List<GlobalNoteRange> _Ranges { get; set; }

    public IEnumerable<IGlobalNoteRange> Ranges
    {
        get => _Ranges?.OfType<IGlobalNoteRange>();
        set => _Ranges = value == null ? new List<GlobalNoteRange>() : value.OfType<GlobalNoteRange>().ToList();
    }
}
