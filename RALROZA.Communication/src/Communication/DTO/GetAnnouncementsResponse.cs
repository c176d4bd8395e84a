/*
 * Reply that bundles announcements, rejected announcements, comments and per-Guid tag lists with
 * the status, echoed protocol id, session and notification. Only the underscore-prefixed concrete
 * members carry tags 5 to 8. The public interface properties convert to and from them. Getters
 * give lazy filtered views and return null when the backing member is null. Setters copy into new
 * concrete collections and drop any element that is not of the concrete type.
 */
using Common.Announcement;
using Common.Communication;
using ProtoBuf;
using RALROZA.Common;
using RALROZA.Model;

namespace Communication.DTO;

[ProtoContract]
public class GetAnnouncementsResponse : IGetAnnouncementsResponse
{
    public GetAnnouncementsResponse() { }

    /// <summary>
    /// Arguments go through the interface setters. Null announcements, rejections or comments
    /// become empty lists, while a null tags map stays null.
    /// </summary>
    public GetAnnouncementsResponse(StatusCode status, int protocolId, Guid sessionRef, long notification, IEnumerable<IAnnouncement> announcements, IEnumerable<IAnnouncement> rejections, IEnumerable<IAnnouncementComment> comments, Dictionary<Guid, IEnumerable<ITag>> tags)
    {
        Status = status;
        SessionRef = sessionRef;
        ProtocolId = protocolId;
        Notification = notification;
        Announcements = announcements;
        Rejections = rejections;
        Comments = comments;
        Tags = tags;
    }

    [ProtoMember(1)]
    public StatusCode Status { get; set; }

    [ProtoMember(2)]
    public int ProtocolId { get; set; }

    [ProtoMember(3)]
    public Guid SessionRef { get; set; }

    [ProtoMember(4)]
    public long Notification { get; set; }

    [ProtoMember(5)]
    public List<Announcement> _Announcements { get; set; }

    [ProtoMember(6)]
    public List<Announcement> _Rejections { get; set; }

    [ProtoMember(7)]
    public List<AnnouncementComment> _Comments { get; set; }

    /// <summary>
    /// Map from a Guid key to a concrete tag list, serialized under tag 8.
    /// </summary>
    [ProtoMember(8)]
    public Dictionary<Guid, List<Tag>> _Tags { get; set; }

    public IEnumerable<IAnnouncement> Announcements { 
        get
        {
            if (_Announcements != null)
                return _Announcements.OfType<IAnnouncement>();
            return null;
        }
        set
        {
            // Null yields an empty list. Four IAnnouncement items, one of which is another
            // implementation, store three.
            if (value == null)
                _Announcements = new List<Announcement>();
            else
                _Announcements = value.OfType<Announcement>().ToList();
        }
    }

    public IEnumerable<IAnnouncement> Rejections { 
        get
        {
            if (_Rejections != null)
                return _Rejections.OfType<IAnnouncement>();
            return null;
        }
        set
        {
            // Same conversion as Announcements, written into _Rejections. Reading Rejections after
            // a null set gives an empty sequence.
            if (value == null)
                _Rejections = new List<Announcement>();
            else
                _Rejections = value.OfType<Announcement>().ToList();
        }
    }

    public IEnumerable<IAnnouncementComment> Comments 
    { 
        get
        {
            if (_Comments != null)
                return _Comments.OfType<IAnnouncementComment>();
            return null;
        }
        set
        {
            // Keeps only AnnouncementComment items. Null becomes an empty list.
            if (value == null)
                _Comments = new List<AnnouncementComment>();
            else
                _Comments = value.OfType<AnnouncementComment>().ToList();
        }
    }

    public Dictionary<Guid, IEnumerable<ITag>> Tags 
    { 
        get {
            // Builds a new dictionary on each read, and each value is a lazy view over the stored
            // list. Adding or removing keys in the result therefore leaves _Tags unchanged.
            if (_Tags != null)
                return _Tags.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.OfType<ITag>());
            return null;
        }
        set
        {
            // Unlike the list setters, null keeps _Tags null, so Tags then reads back as null
            // rather than empty.
            if (value == null)
                _Tags = null;
            else
                _Tags = value.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.OfType<Tag>().ToList());
        }
    }
}
