/*
 * Json.NET converter for bool properties that accepts the server's several flag forms when reading
 * and writes numbers back.
 */
using System;
using Newtonsoft.Json;

namespace DaldeVel.Controls
{
    /// <summary>
    /// Reads the server's flags (0/1, "0"/"1", true/false) as bool; null reads as false. Writes 0/1.
    /// </summary>
    public class BoolConvert : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Boolean:
                    return (bool)reader.Value;
                case JsonToken.Integer:
                    // Only exactly 1 is true, so 2 or -1 read as false.
                    return Convert.ToInt64(reader.Value) == 1;
                case JsonToken.String:
                    // Surrounding blanks are ignored and "TRUE" counts; any other text, such as
                    // "yes" or "2", reads false.
                    var texto = ((string)reader.Value).Trim();
                    return texto == "1" || texto.Equals("true", StringComparison.OrdinalIgnoreCase);
                case JsonToken.Null:
                    return false;
                // Floats such as 1.0, arrays and objects end here and fail the whole
                // deserialization.
                default:
                    throw new JsonSerializationException($"Valor inesperado para bool: {reader.TokenType}");
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((bool)value ? 1 : 0);
        }
    }
}
