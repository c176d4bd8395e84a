using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RALROZA.Utility.JsonConverters
{
    /// <summary>
    /// Writes a Guid as its plain string and reads it back from a string in any Guid format;
    /// an empty or null string reads as Guid.Empty.
    /// </summary>
    public class GuidToStringConverter : JsonConverter<Guid>
    {
        public override Guid Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
                return Guid.Empty;

            string value = reader.GetString();
            return string.IsNullOrWhiteSpace(value) ? Guid.Empty : Guid.Parse(value);
        }

        public override void Write(Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
