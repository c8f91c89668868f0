/*
 * Exposes the config file's application settings as read-only ints. Each getter reads its key
 * through the ApplicationSettingsBase indexer and casts the value to int. When the file omits a
 * key, the property falls back to its DefaultSettingValue.
 */
using System.Configuration;

namespace melsanix.Properties
{
    /// <summary>
    /// Application-scoped settings read from melsanix.exe.config (applicationSettings/melsanix.Properties.Settings),
    /// the section that ralneVex edits.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// By default FirstPort to LastPort covers ten ports, 4401 through 4410, and the three
        /// single ports follow at 4411 to 4413.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("4401")]
        public int FirstPort => (int)this["FirstPort"];

        [ApplicationScopedSetting, DefaultSettingValue("4410")]
        public int LastPort => (int)this["LastPort"];

        [ApplicationScopedSetting, DefaultSettingValue("4411")]
        public int DevicePort => (int)this["DevicePort"];

        [ApplicationScopedSetting, DefaultSettingValue("4412")]
        public int VideoPort => (int)this["VideoPort"];

        [ApplicationScopedSetting, DefaultSettingValue("4413")]
        public int CapturePort => (int)this["CapturePort"];

        [ApplicationScopedSetting, DefaultSettingValue("1")]
        public int LogLevel => (int)this["LogLevel"];
    }
}
