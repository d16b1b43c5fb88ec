// Stand-in for the CAD host's registry editor base class (DentalConfig.RegistryEditorBase): values under HKCU\MainKey (Windows only).
using Microsoft.Win32;

namespace DentalConfig
{
    public class RegistryEditorBase
    {
        protected string MainKey { get; set; }

        public void SetBoolean(string name, bool value)
        {
            using var key = Registry.CurrentUser.CreateSubKey(MainKey);
            key.SetValue(name, value.ToString());
        }

        public bool? GetBoolean(string name)
        {
            using var key = Registry.CurrentUser.OpenSubKey(MainKey);
            return bool.TryParse(key?.GetValue(name) as string, out var value) ? value : null;
        }
    }
}
