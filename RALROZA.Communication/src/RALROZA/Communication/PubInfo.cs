/*
 * Protobuf record of a publisher with its Guid, name and titles. Titles travel as the tag-3 list
 * of TitleInf, and callers use the Titles enumerable over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace

namespace RALROZA.Communication
{
    using RALROZA.Common;
    using ProtoBuf;

    [ProtoContract]
    [ComTransform]
    public class PubInfo : IPublisherInfo
    {
        public PubInfo()
        {
            this._Titles = new List<TitleInf>();
        }

        public PubInfo(IPublisherInfo pubInfo)
        {
            this.Name = pubInfo.Name;
            this.PublisherRef = pubInfo.PublisherRef;
            this.Titles = pubInfo.Titles;
        }

        public PubInfo(Guid publisherRef, string name, IEnumerable<ITitleInfo> titles)
        {
            this.PublisherRef = publisherRef;
            this.Name = name;
            this.Titles = titles;
        }

        [ProtoMember(1)]
        public Guid PublisherRef { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public List<TitleInf> _Titles { get; set; }

        public IEnumerable<ITitleInfo> Titles
        {
            get
            {
                // Returns null when the backing list is null, for example after direct assignment,
                // instead of creating one.
                return this._Titles?.OfType<ITitleInfo>();
            }
            set
            {
                if (value == null)
                {
                    this._Titles = new List<TitleInf>();
                }
                else
                {
                    // Keeps only TitleInf instances, copied into a new list. Other ITitleInfo
                    // types and null entries are dropped, and a null value gives an empty list.
                    this._Titles = value.OfType<TitleInf>().ToList<TitleInf>();
                }
            }
        }
    }
}
