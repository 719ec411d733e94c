/*
 * In-memory source whose settings start as one global entry holding "_override": "forbid"; Update
 * edits that entry and republishes it.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Mac.AppSettings
{
    public class RuntimeSettingsSource : MemorySettingsSource
    {
        public RuntimeSettingsSource(DynamicSettings settings)
        :
            base(
                settings)
        {
            // After the base constructor runs, Settings is reset to this single global entry.
            Settings =
                new[]
                {
                    new ScopedDynamicSettings(
                        SettingsScope
                            .Global,
                        new DynamicSettings()
                            .Update("_override", "forbid"))
                };
        }
        
        public DynamicSettings Update(string path, object value)
        {
            // The global entry is updated, rewrapped as a one-entry global list and also returned
            // to the caller.
            var settings = Settings.GlobalSingle().Update(path, value);

            Settings = ScopedDynamicSettings.GlobalList(settings);

            return settings;
        }
    }
}
