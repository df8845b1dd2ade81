/*
 * Loads and saves the sync settings through a pluggable source. The JSON-file source writes them
 * as camel-cased, indented JSON at a fixed full path. ConfigurationManager caches the loaded
 * object: the first read of Config calls Load, and later reads return that same instance. Save
 * writes whatever the cached object holds.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Fennotor.WorkPlan.WebSync.Configuration
{
	public class Configuration
	{
		public bool IgnoreInvalidServerCertificate { get; set; }
		public string ApiUrl { get; set; }
		public string ApiKey { get; set; }
		public string DataSource { get; set; }
		public string UserId { get; set; }
		/// <summary>
		/// Holds the stored form, either "aes256:" plus Base64 ciphertext or a plain value; read it
		/// through GetPassword.
		/// </summary>
		public string Password { get; set; }
		public int ClientNo { get; set; }
		public int ClientYear { get; set; }
	}

	public class ConfigurationManager
	{
		private readonly IConfigurationSource configurationSource;

		private Configuration config;
		public Configuration Config
		{
			get
			{
				// Because of this lazy load, a Save before any Load writes back the file's own
				// contents rather than null.
				if (config == null)
					Load();
				return config;
			}
		}

		public ConfigurationManager(IConfigurationSource configurationSource)
		{
			this.configurationSource = configurationSource;
		}

		public void Load()
		{
			config = configurationSource.Load();
		}

		public void Save()
		{
			configurationSource.Save(Config);
		}
	}

	public class JsonFileConfigurationSource : IConfigurationSource
	{
		private readonly string filename;
		private readonly JsonSerializerSettings jsonSerializerSettings;

		public JsonFileConfigurationSource(string filename)
		{
			// Resolved once here, so a later change of working directory does not move the file.
			this.filename = Path.GetFullPath(filename);
			this.jsonSerializerSettings = new JsonSerializerSettings()
			{
				ContractResolver = new CamelCasePropertyNamesContractResolver(),
				Formatting = Formatting.Indented
			};
		}

		public Configuration Load()
		{
			try
			{
				return JsonConvert.DeserializeObject<Configuration>(File.ReadAllText(filename), jsonSerializerSettings);
			}
			catch (FileNotFoundException ex)
			{
				throw new Exception("Configuration file '" + filename + "' not found. Create one and try again.", ex);
			}
		}

		public void Save(Configuration config)
		{
			using (var fs = File.Create(filename))
			using (var sw = new StreamWriter(fs))
			using (var writer = new JsonTextWriter(sw))
			{
				var serializer = JsonSerializer.Create(jsonSerializerSettings);
				serializer.Serialize(writer, config);
			}
		}
	}
}
