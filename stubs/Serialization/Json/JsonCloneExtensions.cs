// Stand-in for PiWeb's Zenlelio.WELVIREL.PiWeb.Serialization.Json clone extension (outside code), written from its callers in src/.
namespace Zenlelio.WELVIREL.PiWeb.Serialization.Json
{
	using Newtonsoft.Json;

	/// <summary>Copies objects through their JSON form.</summary>
	public static class JsonCloneExtensions
	{
		private static readonly JsonSerializerSettings _Settings = new JsonSerializerSettings
		{
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		/// <summary>A deep copy of <paramref name="source"/>: it is written to JSON and read back as a new object.</summary>
		public static T JSONClone<T>(this T source)
		{
			if (source == null)
			{
				return default(T);
			}

			return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, _Settings), source.GetType(), _Settings);
		}
	}
}
