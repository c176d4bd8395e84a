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
        var token = JToken.Load(reader);
        var input = existingValue as List<KeyValuePair<ExternalLinkingSection, string>> ?? new List<KeyValuePair<ExternalLinkingSection, string>>();
        if (token is JArray array)
        {
            foreach (var item in array)
            {
                input.Add(new KeyValuePair<ExternalLinkingSection, string>((ExternalLinkingSection)(int)item["key"], (string)item["value"]));
            }
            return input.ToDictionary(x => x.Key, x => x.Value);
        }
        var jobj = (JObject)token;
        foreach (var l in Enum.GetValues(typeof(ExternalLinkingSection)).Cast<ExternalLinkingSection>())
        {
            var entry = jobj[((int)l).ToString()];
            if (entry != null)
            {
                input.Add(new KeyValuePair<ExternalLinkingSection, string>(l, entry.ToString()));
            }
        }
        return input.ToDictionary(x => x.Key, x => x.Value);
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(IDictionary<ExternalLinkingSection, string>) == objectType;
    }
}
