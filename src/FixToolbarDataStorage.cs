using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System.Linq;
using System.Reflection;

namespace KKAPI.Studio.UI.Toolbars
{
	/// <summary>
	/// KKAPI 1.43 and later save the option-bar button positions as sorted key:row:col entries joined by '|'.
	/// They mean to leave out every key that two buttons share, but look up the bare key among those entries,
	/// so both positions are saved. The postfix takes every entry whose key occurs more than once out of the
	/// saved value.
	/// </summary>
	internal static class FixToolbarDataStorage
	{
		private const BindingFlags bindingAttr = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		private static readonly ManualLogSource logger = Logger.CreateLogSource("FixToolbarDataStorage");
		private static FieldInfo positionSetting;

		/// <summary>
		/// Does nothing where the type, the method or the field is missing, as in older versions.
		/// </summary>
		public static void Hook(PluginInfo plugin, Harmony harmony)
		{
			var type = plugin.Instance.GetType().Assembly.GetType("KKAPI.Studio.UI.Toolbars.ToolbarDataStorage");
			var method = type?.GetMethod("SaveButtonPositions", bindingAttr);
			positionSetting = type?.GetField("_positionSetting", bindingAttr);
			if (method == null || positionSetting?.FieldType != typeof(ConfigEntry<string>)) return;
			harmony.Patch(method, postfix: new HarmonyMethod(typeof(FixToolbarDataStorage).GetMethod(nameof(SaveButtonPositions_Postfix), bindingAttr)));
		}
		private static void SaveButtonPositions_Postfix()
		{
			var setting = positionSetting.GetValue(null) as ConfigEntry<string>;
			if (string.IsNullOrEmpty(setting?.Value)) return;
			var entries = setting.Value.Split('|');
			var duplicates = entries.GroupBy(Key).Where(group => group.Count() > 1).Select(group => group.Key).ToArray();
			if (duplicates.Length == 0) return;
			logger.LogWarning("Toolbar button IDs used more than once: " + string.Join(", ", duplicates) + ". These settings will not be saved until the IDs are changed to be unique");
			setting.Value = string.Join("|", entries.Where(entry => !duplicates.Contains(Key(entry))));
		}
		/// <summary>
		/// The key is what comes before the last two colons.
		/// </summary>
		private static string Key(string entry) => entry.Substring(0, entry.LastIndexOf(':', entry.LastIndexOf(':') - 1));
	}
}
