/*
 * Response carrying splash page data in portrait and landscape form as byte arrays, plus status,
 * protocol id and session, in a protobuf-net contract with tags 1 to 5.
 */
using System;
using System.Reflection.Metadata;

using ProtoBuf;

using RALROZA.Common;

namespace RALROZA.Communication
{
  [ProtoContract]
  public class RequSplashR : IRequestSplashResponse
    {
        public RequSplashR() { }
        /// <summary>
        /// Copies each value from any IRequestSplashResponse. The two arrays are assigned by
        /// reference, so the copy shares their bytes with the source.
        /// </summary>
        public RequSplashR(IRequestSplashResponse splashResponse) 
        {
          Status = splashResponse.Status;
          ProtocolId = splashResponse.ProtocolId;
          SessionRef = splashResponse.SessionRef;
          SplashpagePortrait = splashResponse.SplashpagePortrait;
          SplashpageLandscape = splashResponse.SplashpageLandscape;
        }

        public RequSplashR(StatusCode status, int protocolId, System.Guid sessionRef, byte[] splashpagePortrait, byte[] splashpageLandscape)
        {
          Status = status;
          ProtocolId = protocolId;
          SessionRef = sessionRef;
          SplashpagePortrait = splashpagePortrait;
          SplashpageLandscape = splashpageLandscape;
        }

        [ProtoMember(1)]
        public StatusCode Status { get; set; }
        [ProtoMember(2)]
        public int ProtocolId { get; set; }
        [ProtoMember(3)]
        public System.Guid SessionRef { get; set; }
        /// <summary>
        /// A null array is kept as null; nothing checks that either image is present.
        /// </summary>
        [ProtoMember(4)]
        public byte[] SplashpagePortrait { get; set; }
        [ProtoMember(5)]
        public byte[] SplashpageLandscape { get; set; }
    }
}
