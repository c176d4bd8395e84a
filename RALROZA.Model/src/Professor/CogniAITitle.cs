using System.Text.Json.Serialization;
using ProtoBuf;
using RALROZA.Common.Professor;

/*
 * a ChatRequest uses a CogniAITitle as a title reference and a CogniAIModel as a point to the LLM/AI
 * model reference
 */

namespace RALROZA.Model.Professor
{
    [ProtoContract]
    public class CogniAITitle : ICogniAITitle
    {
        public CogniAITitle() { }
        public CogniAITitle(string versionId, string title) {
            VersionId = versionId;
            Title = title;
        }

        [ProtoMember(1)]
        [JsonPropertyName("versionId")]
        public string VersionId { get; set; }

        [ProtoMember(2)]
        [JsonPropertyName("title")]
        public string Title { get; set; }

        public override string ToString()
        {
            return Title;
        }
    }
}
