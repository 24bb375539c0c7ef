using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace ModelFramework
{
    /// <summary>
    /// Converter for reading MANPRO JSON nest header specification record
    /// </summary>
    public class NestNodeConverter : JsonConverter
    {
        #region JsonConverter Members

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(NestNode);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType != JsonToken.StartArray)
            {
                // Expected shape: [regType, nodeId, nestCoefficient, [alternativeIds...],
                // [nodeIds...]]; regType is read but never stored.
                throw new Exception("Unexpected token parsing node. Expected StartArray, got " + reader.TokenType);
            }
            reader.Read();
            string regType = (string)reader.Value;
            reader.Read();
            int nodeId = Convert.ToInt32(reader.Value);
            reader.Read();
            double nestCoefficient = Convert.ToDouble(reader.Value);
            reader.Read();
            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new Exception("Unexpected token parsing node. Expected StartArray, got " + reader.TokenType);
            }
            reader.Read();
            List<int> alternativeIds = new List<int>();
            // An empty inner array ends the loop at once; a null value (JSON null) also stops it
            // early, which leaves the reader out of step.
            while (reader.TokenType != JsonToken.EndArray)
            {
                alternativeIds.Add(Convert.ToInt32(reader.Value));
                reader.Read();
                if (reader.Value == null) { break; }
            }
            reader.Read();
            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new Exception("Unexpected token parsing node. Expected StartArray, got " + reader.TokenType);
            }
            reader.Read();
            List<int> nodeIds = new List<int>();
            while (reader.TokenType != JsonToken.EndArray)
            {
                nodeIds.Add(Convert.ToInt32(reader.Value));
                reader.Read();
                if (reader.Value == null) { break; }
            }
            reader.Read();
            // The closing bracket of the outer array must come straight after the two lists.
            if (reader.TokenType != JsonToken.EndArray)
            {
                throw new Exception("Unexpected token parsing node. Expected EndArray, got " + reader.TokenType);
            }
            return new NestNode(nodeId, nestCoefficient, alternativeIds.ToArray(), nodeIds.ToArray());
        }

        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // the NestNode and its deserializer is currently only used for input, when the configuration file needs to be processed. There's no need right now to serialized NestNodes back to a json stream
            // the 'raw' equivalent configuration is used to create the output
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            // Only null can be written; any NestNode value throws.
            throw new NotImplementedException("Do not need to serialize this object type");
        }

        #endregion
    }
}
