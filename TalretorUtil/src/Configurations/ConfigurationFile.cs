/*
 * Reads typed values from the application's appSettings section and writes values back to the
 * executable's config file. The overloads that take a default return it only when the key is
 * absent. The typed getters parse the stored string. The setters store every value as a string
 * through SetString, which saves the file and reloads the section so later reads see the change.
 */
using System.Configuration;
using System.Linq;

namespace Talretor.Util.Configurations
{
    public class ConfigurationFile
    {
        public string GetString(string name)
        {
            Guard.AgainstNullOrEmpty(name, "name");
            return ConfigurationManager.AppSettings.Get(name);
        }

        public int GetInt(string name)
        {
            Guard.AgainstNullOrEmpty(name, "name");
            // A missing key gives null, which int.Parse rejects with ArgumentNullException, and
            // non-integer text throws FormatException.
            return int.Parse(ConfigurationManager.AppSettings.Get(name));
        }

        public bool GetBool(string name)
        {
            Guard.AgainstNullOrEmpty(name, "name");
            return bool.Parse(ConfigurationManager.AppSettings.Get(name));
        }

        public string GetString(string name, string defaultValue)
        {
            Guard.AgainstNullOrEmpty(name, "name");

            if (!HasKey(name)) {
                return defaultValue;
            }
            return GetString(name);
        }

        public int GetInt(string name, int defaultValue)
        {
            Guard.AgainstNullOrEmpty(name, "name");

            // Only an absent key yields the default, so a key whose text cannot be parsed still
            // throws from GetInt(name).
            if (!HasKey(name)) {
                return defaultValue;
            }
            return GetInt(name);
        }

        public bool GetBool(string name, bool defaultValue)
        {
            Guard.AgainstNullOrEmpty(name, "name");

            if (!HasKey(name)) {
                return defaultValue;
            }
            return GetBool(name);
        }

        public void SetString(string name, string value)
        {
            Configuration configurationFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The Settings indexer returns null for an unknown name, so in that case the setting
            // is added instead of updated.
            if (configurationFile.AppSettings.Settings[name] == null) {
                configurationFile.AppSettings.Settings.Add(name, value);
            } else {
                configurationFile.AppSettings.Settings[name].Value = value;
            }
            configurationFile.Save(ConfigurationSaveMode.Modified);
            // Without this refresh, ConfigurationManager.AppSettings would keep serving the values
            // cached before the save.
            ConfigurationManager.RefreshSection("appSettings");
        }

        public void SetInt(string name, int value)
        {
            SetString(name, value.ToString());
        }

        public void SetBool(string name, bool value)
        {
            // bool.ToString writes "True" or "False", which bool.Parse in GetBool reads back.
            SetString(name, value.ToString());
        }

        public bool HasKey(string name)
        {
            return ConfigurationManager.AppSettings.AllKeys.Contains(name);
        }
    }
}
