using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RALROZA.Utility;

namespace Utility;


public class EnumDictionaryConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        var accessories = new List<KeyValuePair<ExternalLinkingSection, string>>((Dictionary<ExternalLinkingSection, string>)value);
        writer.WriteStartArray();
        foreach (var accessory in accessories)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("key");
            writer.WriteValue((int)accessory.Key);
            writer.WritePropertyName("value");
            writer.WriteValue(accessory.Value);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var jobj = JObject.Load(reader);
        var input = existingValue as List<KeyValuePair<ExternalLinkingSection, string>> ?? new List<KeyValuePair<ExternalLinkingSection, string>>();
        foreach (var l in Enum.GetValues(typeof(ExternalLinkingSection)).Cast<ExternalLinkingSection>())
        {
            input.Add(new KeyValuePair<ExternalLinkingSection, string>(l, jobj[((int)l).ToString()].ToString()));
        }
        return input.ToDictionary(x => x.Key, x => x.Value);
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(IDictionary<ExternalLinkingSection, string>) == objectType;
    }
}
