// Stand-in for the KKAPI plug-in (marco.kkapi): its version (set by a host through its Metadata), the
// toolbar position store, the rows and controls it adds to the studio's panels, the maker's loading event and
// its GUI entries.
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace KKAPI
{
	[BepInPlugin("marco.kkapi", "Modding API", "1.42")]
	public class KoikatuAPI : BaseUnityPlugin
	{
		private void Awake()
		{
			Maker.MakerAPI.MakerFinishedLoading += (sender, e) => Logger.LogInfo("Maker finished loading");
			if (Application.productName == "StudioNEOV2")
				Studio.UI.StudioControls.Add();
		}
		private IEnumerator Start()
		{
			if (Application.productName == "StudioNEOV2") yield break;
			do
				yield return null;
			while (GameObject.Find("CharaCustom/CustomControl") == null);
			Maker.MakerAPI.OnMakerFinishedLoading(this);
		}
	}
}

namespace KKAPI.Maker
{
	public static class MakerAPI
	{
		public static event EventHandler MakerFinishedLoading;
		internal static void OnMakerFinishedLoading(object sender) => MakerFinishedLoading?.Invoke(sender, EventArgs.Empty);
	}
}

namespace KKAPI.Maker.UI
{
	public class BaseGuiEntry
	{
		public GameObject ControlObject { get; set; }
	}
}

namespace KKAPI.Studio.UI
{
	/// <summary>
	/// Rows after Etc in the state panel, and controls in two of the screen effect groups, each listening here.
	/// </summary>
	public static class StudioControls
	{
		public static readonly List<string> Clicks = new List<string>();

		internal static void Add()
		{
			var content = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/01_State/Viewport/Content").transform;
			for (int i = 0; i < 2; i++)
			{
				var row = new GameObject("KKAPI Row " + i, typeof(RectTransform), typeof(Toggle));
				row.transform.SetParent(content, false);
				row.transform.SetSiblingIndex(content.Find("Etc").GetSiblingIndex() + 1 + i);
				row.GetComponent<Toggle>().onValueChanged.AddListener(value => Clicks.Add(row.name));
			}
			var effects = GameObject.Find("StudioScene/Canvas Main Menu/04_System/01_Screen Effect/Screen Effect/Viewport/Content").transform;
			var toggle = new GameObject("Toggle", typeof(RectTransform), typeof(Toggle));
			toggle.transform.SetParent(Group(effects.Find("Fog")), false);
			toggle.GetComponent<Toggle>().onValueChanged.AddListener(value => Clicks.Add("Fog"));
			var button = new GameObject("Button", typeof(RectTransform), typeof(Button));
			button.transform.SetParent(Group(effects.Find("Sun")), false);
			button.GetComponent<Button>().onClick.AddListener(() => Clicks.Add("Sun"));
		}
		private static Transform Group(Transform parent)
		{
			var group = new GameObject("KKAPI Group", typeof(RectTransform));
			group.transform.SetParent(parent, false);
			return group.transform;
		}
	}
}

namespace KKAPI.Studio.UI.Toolbars
{
	public class ToolbarControlBase
	{
		public ToolbarControlBase(string buttonID, int row, int column)
		{
			ButtonID = buttonID;
			Row = row;
			Column = column;
		}
		public string ButtonID { get; }
		public int Row { get; }
		public int Column { get; }
	}

	internal static class ToolbarDataStorage
	{
		private static readonly ConfigEntry<string> _positionSetting = new ConfigEntry<string>("");

		/// <summary>
		/// Saves key:row:col entries, sorted and joined by '|'. Keys that two buttons share are meant to be left
		/// out, but the bare key is looked up among the entries, so nothing is.
		/// </summary>
		internal static void SaveButtonPositions(ICollection<ToolbarControlBase> buttons)
		{
			var entries = buttons.Select(button => $"{button.ButtonID}:{button.Row}:{button.Column}").OrderBy(entry => entry).ToList();
			var shared = buttons.GroupBy(button => button.ButtonID).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
			if (shared.Count > 0)
				BepInEx.Logging.Logger.CreateLogSource("KKAPI").LogWarning($"Toolbar buttons share the IDs {string.Join(", ", shared)}. These settings will not be saved until the IDs are changed to be unique");
			entries.RemoveAll(entry => shared.Contains(entry));
			_positionSetting.Value = string.Join("|", entries);
		}
	}
}
