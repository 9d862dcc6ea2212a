using System;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;

namespace DesktopErrorFinder.Common
{
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8
    }

    /// <summary>
    /// A key with its modifiers, such as the editor shortcut; stored as JSON by the settings.
    /// </summary>
    public class HotKey
    {
        public HotKey(KeyModifier keyModifiers, Key key)
        {
            KeyModifiers = keyModifiers;
            Key = key;
        }

        public KeyModifier KeyModifiers { get; }

        public Key Key { get; }

        /// <summary>
        /// The modifiers in the order Ctrl, Alt, Shift, Win, then the key: "Ctrl + L".
        /// </summary>
        [JsonIgnore]
        public string Description =>
            string.Join(" + ", new[] { KeyModifier.Ctrl, KeyModifier.Alt, KeyModifier.Shift, KeyModifier.Win }
                .Where(m => KeyModifiers.HasFlag(m)).Select(m => m.ToString()).Append(Key.ToString()));
    }
}
