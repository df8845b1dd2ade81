/*
 * Points the JSON configuration source at a fixed config.json in Fennotor\WorkPlanWebSync under
 * the machine-wide application data folder, so the service and the encryptpasswords switch use the
 * same file.
 */
using System;
using System.IO;
using Fennotor.WorkPlan.WebSync.Configuration;

namespace WorkPlanWebSyncService
{
    public class ServiceConfigurationSource : JsonFileConfigurationSource
    {
        private static readonly string ConfigFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Fennotor",
            "WorkPlanWebSync", "config.json");

        public ServiceConfigurationSource() : base(ConfigFile)
        {
        }
    }
}
