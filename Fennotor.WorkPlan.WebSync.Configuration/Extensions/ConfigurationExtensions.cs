/*
 * Routes Configuration.Password through PasswordUtils, so callers see plain text while the stored
 * value keeps its prefixed encrypted form.
 */
using Fennotor.WorkPlan.WebSync.Configuration.Utils;

namespace Fennotor.WorkPlan.WebSync.Configuration.Extensions
{
	public static class ConfigurationExtensions
	{
		public static string GetPassword(this Configuration config)
		{
			return PasswordUtils.DecryptPassword(config.Password);
		}

		public static void SetPassword(this Configuration config, string password)
		{
			config.Password = PasswordUtils.EncryptPassword(password);
		}
	}
}
