/*
 * Two link rows place a term at a position under a head id, one for documents and one for titles.
 * Both index HeadId and TermId, so a lookup can start from either side. Neither class is a
 * protobuf contract, and RowSerializer has no case for them.
 */
using System;
using System.Text;
using RALROZA.Common;
using RALROZA.Model.Interfaces.MetaContent;
using SQLite;

namespace RALROZA.Model;
public class TermToDoc : ITermToDoc
{
    //Dispose pattern
    public void Dispose()
    {
        Dispose(true);
    }
    ~TermToDoc()
    {
        Dispose(false);
    }
    protected virtual void Dispose(bool disposing)
    {
    }

    public TermToDoc(int headId, int termId, int position)
    {
        HeadId = headId;
        TermId = termId;
        Position = position;
    }
    public TermToDoc() : this(0,0,0) { }
    
    /// <summary>
    /// Id is not copied, so the new row has Id 0 until an insert gives it a new key.
    /// </summary>
    public TermToDoc(ITermToDocData iTermToDocData)
    {
        HeadId = iTermToDocData.HeadId;
        TermId = iTermToDocData.TermId;
        Position = iTermToDocData.Position;
    }

    [Preserve]
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Preserve]
    [Indexed(Name = "TermIndex2")]
    public int HeadId { get; set; }

    [Preserve]
    [Indexed(Name = "TermIndex")]
    public int TermId { get; set; }

    /// <summary>
    /// Position is not indexed, so ordering within one head is done on the rows found by HeadId.
    /// </summary>
    [Preserve]
    public int Position { get; set; }

    public void AppendToStringBuilder(StringBuilder sb)
    {
        throw new NotImplementedException();
    }
}

public class TermToTitle : ITermToTitle
{
    public TermToTitle(int headId, int termId, int position)
    {
        HeadId = headId;
        TermId = termId;
        Position = position;
    }
    public TermToTitle() : this(0, 0, 0) { }

    /// <summary>
    /// Unlike TermToDoc, this copy constructor also takes Id from the source.
    /// </summary>
    public TermToTitle(ITermToTitleData iTermToTitleData)
    {
        Id = iTermToTitleData.Id;
        HeadId = iTermToTitleData.HeadId;
        TermId = iTermToTitleData.TermId;
        Position = iTermToTitleData.Position;
    }

    [Preserve]
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Preserve]
    [Indexed(Name = "TermToTitle_HeadId")]
    public int HeadId { get; set; }

    [Preserve]
    [Indexed(Name = "TermToTitle_TermId")]
    public int TermId { get; set; }

    [Preserve]
    public int Position { get; set; }

    public void AppendToStringBuilder(StringBuilder sb)
    {
        throw new NotImplementedException();
    }
}
