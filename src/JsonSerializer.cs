/*
 * Wraps Newtonsoft Json.NET behind ISerializer, using the same NestNodeConverter and non-public
 * default constructor handling for file reads, string reads and serialization.
 */
using System.IO;

using Newtonsoft.Json;

namespace ModelFramework
{
	// hack include within ModelFramework so opencsharp code will compile
	public class JsonSerializer : ISerializer
	{
		/// <summary>
		/// DeserializeFile reads streams through this instance, while the string methods use
		/// settings through JsonConvert, so a converter added to one must also be added to the
		/// other.
		/// </summary>
		private Newtonsoft.Json.JsonSerializer serializer;
		private Newtonsoft.Json.JsonSerializerSettings settings;

		public JsonSerializer()
		{
			settings = new Newtonsoft.Json.JsonSerializerSettings();
			Newtonsoft.Json.JsonConverter nestNodeConverter = new NestNodeConverter(); // this needs to be generified in another release
			settings.Converters.Add(nestNodeConverter);
			settings.ConstructorHandling = Newtonsoft.Json.ConstructorHandling.AllowNonPublicDefaultConstructor;
			serializer = new Newtonsoft.Json.JsonSerializer();
			serializer.Converters.Add(nestNodeConverter);
			serializer.ConstructorHandling = Newtonsoft.Json.ConstructorHandling.AllowNonPublicDefaultConstructor;
		}

		public T DeserializeFile<T>(string filespec)
		{
			// Disposing the JsonTextReader also closes the StreamReader, by its default behaviour.
			using (JsonTextReader reader = new JsonTextReader(new StreamReader(filespec)))
			{
				return serializer.Deserialize<T>(reader);
			}
		}

		public T Deserialize<T>(string source)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(source, settings);
		}

		public string Serialize(object source)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(source, Newtonsoft.Json.Formatting.None, settings);
		}
	}
}
