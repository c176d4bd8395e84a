/*
 * Metadata for a book version: cover and background images plus descriptive text fields such as
 * title, creator, language and rights, serialized to protobuf with fixed field numbers. The image
 * getters replace null with an empty array, so they never return null, and AppendToStringBuilder
 * writes a short summary of the identifying fields.
 */
using ProtoBuf;
using RALROZA.Common;
using System;
using System.Reflection.Metadata;

namespace RALROZA.Model
{
    [ProtoContract]
    public class VersionMeta : IVersionMeta, IModel
    {
        /// <summary>
        /// Backing fields for the image properties; they stay null until a getter runs or a value
        /// is set.
        /// </summary>
        private byte[] _CoverImage;
        private byte[] _BackgroundImage;

        [Preserve]
        [ProtoMember(1)]
        public byte[] CoverImage
        {
            get
            {
                // On first read of a null field the getter stores an empty array, so reading
                // changes state, and an image that was never set cannot be told apart from an
                // empty one.
                if( _CoverImage == null )
                    _CoverImage = new byte[0];

                return _CoverImage;
            }
            set => _CoverImage = value;
        }

        [Preserve]
        [ProtoMember(2)]
        public byte[] BackgroundImage
        {
            get
            {
                if (_BackgroundImage == null)
                    _BackgroundImage = new byte[0];

                return _BackgroundImage;
            }
            set => _BackgroundImage = value;
        }

        [Preserve]
        [ProtoMember(3)]
        public string Title { get; set; }

        [Preserve]
        [ProtoMember(4)]
        public string Creator { get; set; }

        [Preserve]
        [ProtoMember(5)]
        public string Publisher { get; set; }

        /// <summary>
        /// Date is a non-nullable DateTime, so an unset value reads as DateTime.MinValue.
        /// </summary>
        [Preserve]
        [ProtoMember(6)]
        public DateTime Date { get; set; }

        [Preserve]
        [ProtoMember(7)]
        public string Description { get; set; }

        [Preserve]
        [ProtoMember(8)]
        public string Language { get; set; }

        [Preserve]
        [ProtoMember(9)]
        public string Extent { get; set; }

        [Preserve]
        [ProtoMember(10)]
        public string Identifier { get; set; }

        [Preserve]
        [ProtoMember(11)]
        public string Subject { get; set; }

        [Preserve]
        [ProtoMember(12)]
        public string Type { get; set; }

        [Preserve]
        [ProtoMember(13)]
        public string Coverage { get; set; }

        [Preserve]
        [ProtoMember(14)]
        public string Contributor { get; set; }

        [Preserve]
        [ProtoMember(15)]
        public string Rights { get; set; }

        [Preserve]
        [ProtoMember(16)]
        public string Source { get; set; }

        [Preserve]
        [ProtoMember(17)]
        public string Format { get; set; }
        [Preserve]
        [ProtoMember(18)]
        public string URL { get; set; }

        public void AppendToStringBuilder(System.Text.StringBuilder sb)
        {
            // Date uses the current culture's default format, and null strings appear as nothing
            // between the quotes.
            sb.AppendFormat("{{ Title:'{0}', Creator:'{1}', Publisher:'{2}', Date:'{3}', Identifier:'{4}' }}", Title, Creator, Publisher, Date, Identifier);
        }
    }
}
