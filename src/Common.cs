/*
 * Holds the shared names and settings of the Ra command tool: the process name, a data folder
 * under local application data, and a config file of key=value lines read into a dictionary.
 * RaConfig reads Ra.config when it is built and again on each Idle call. Get returns null for a
 * missing key, and callers take that as "use the default". Dispose drops the singleton, so the
 * next Instance reads the file anew.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Cloud.Ra.Common
{
    public static class RaConfigStatic
    {
        public const string CmdProcessName = "RaCmd";

        // Without Create, .NET answers "" while the folder does not exist yet.
        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Ra");

        /// <summary>
        /// Adds the version of the assembly that holds this code to the label.
        /// </summary>
        public static string BuildText(string label) => label + " " + Assembly.GetExecutingAssembly().GetName().Version;
    }

    public class RaConfig
    {
        private static RaConfig instance;
        private Dictionary<string, string> settings;

        private RaConfig() => Idle();

        public static RaConfig Instance => instance ??= new RaConfig();

        public static void Dispose() => instance = null;

        // Reads the file again, so that a setting changed while the program started is in force.
        public void Idle()
        {
            string path = Path.Combine(RaConfigStatic.DataFolder, "Ra.config");
            // Cleared before the existence check, so a missing file leaves no settings rather than
            // old ones.
            settings = [];
            if (!File.Exists(path))
                return;
            foreach (string line in File.ReadLines(path))
            {
                // Splits only at the first '=': "a=b=c" gives key "a" and value "b=c". Lines
                // without '=' are skipped, and a later duplicate key overwrites an earlier one.
                string[] pair = line.Split('=', 2);
                if (pair.Length == 2)
                    settings[pair[0].Trim()] = pair[1].Trim();
            }
        }

        public string Get(string name) => settings.GetValueOrDefault(name);
    }

    public static class AppEnvironment
    {
        /// <summary>
        /// True until SetServiceMode is called.
        /// </summary>
        public static bool ServiceMode { get; private set; } = true;

        public static void SetServiceMode(bool serviceMode) => ServiceMode = serviceMode;

        /// <summary>
        /// ErrorReportSettings and TraceSettings return the same string, made from the process name
        /// and the version.
        /// </summary>
        public static string ErrorReportSettings() => RaConfigStatic.BuildText(RaConfigStatic.CmdProcessName);

        public static string TraceSettings() => ErrorReportSettings();
    }

    public static class LanguageHelper
    {
        public static void SetThreadCulture()
        {
            string language = RaConfig.Instance.Get("Language");
            // Sets both the formatting culture and the UI culture; a name that .NET does not know
            // makes the CultureInfo constructor throw.
            if (language != null)
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(language);
        }
    }
}
