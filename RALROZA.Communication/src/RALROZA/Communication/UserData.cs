// ReSharper disable All

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    /// <summary>
    /// Plain protobuf record of user and session settings with only the implicit empty constructor.
    /// Every member is set directly, and tags 1 to 7 fix each field's wire identity.
    /// </summary>
    [ProtoContract]
    public class UserData : IUserData
    {
        [ProtoMember(1)]
        public int Id { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; }

        [ProtoMember(3)]
        public string UserUID { get; set; }

        [ProtoMember(4)]
        public string SessionUID { get; set; }

        [ProtoMember(5)]
        public bool RememberMe { get; set; }

        [ProtoMember(6)]
        public bool IsAutomaticUpdatesEnabled { get; set; }

        [ProtoMember(7)]
        public string LibraryKey { get; set; }
    }
}
