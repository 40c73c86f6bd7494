/*
 * Loads a TConfig from XML. It prefers the config file in the platform configs directory, falls
 * back to a base file next to the plugin assembly, and finally to the subclass defaults. When the
 * base file or the defaults are used, the result is written to the configs path, so later loads
 * read that file. Subclasses supply the file names and defaults, and may override the string
 * conversions.
 */
using Plugin.AutoClosing.App.Extensions;
using System.IO;
using System.Reflection;

namespace Plugin.AutoClosing.App.Helpers.Config
{
    public abstract class BaseConfigLoader<TConfig> where TConfig : class
    {
        protected abstract string BaseConfigFileName { get; }
        protected abstract string ConfigFileName { get; }

        protected abstract TConfig GetDefaultConfig();

        protected virtual string GetConfigAsString(TConfig config) =>
            config.ToXml();

        protected virtual TConfig GetConfigAsObject(string config) =>
            config.FromXml<TConfig>();

        protected virtual string GetBaseConfigFilePath()
        {
            // A blank BaseConfigFileName yields null, which Load treats as having no base file.
            return string.IsNullOrWhiteSpace(BaseConfigFileName)
                ? default
                : Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), BaseConfigFileName);
        }

        protected virtual string GetConfigFilePath() => Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), ConfigFileName);

        public virtual TConfig Load()
        {
            var config = GetDefaultConfig();

            var configPath = GetConfigFilePath();
            if (configPath is not null && File.Exists(configPath))
            {
                // A config already in the configs directory is returned as read and is not
                // re-saved.
                return GetConfigAsObject(File.ReadAllText(configPath));
            }

            configPath = GetBaseConfigFilePath();
            if (configPath is not null && File.Exists(configPath))
            {
                config = GetConfigAsObject(File.ReadAllText(configPath));

                // Copies the base file's contents into the configs directory for the next Load.
                Save(config);
                return config;
            }

            Save(config);
            return config;
        }

        public virtual void Save(TConfig config)
        {
            var configPath = GetConfigFilePath();
            var text = GetConfigAsString(config);
            File.WriteAllText(configPath, text);
        }
    }
}
