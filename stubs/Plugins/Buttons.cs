// Stand-ins for plug-ins that add buttons to the studio's bars: Material Editor and Studio Custom Masking (each a
// work-bar "Button Route(Clone)" with its own listener), VNGE (its GuiBehavior, whose buttons and SSS Builder
// window these are), and one that adds as many option buttons as its host asks, at load and later, beside
// buttons whose icons carry listed hashes.
using BepInEx;
using StandIns;
using UnityEngine;

namespace KK_Plugins.MaterialEditor
{
	[BepInPlugin("com.deathweasel.bepinex.materialeditor", "Material Editor", "3.0")]
	public class MaterialEditorPlugin : BaseUnityPlugin
	{
		private void Awake() => Bars.Add(Bars.Work, null, Icons.WithHash("material", 4u), () => Logger.LogInfo("Material Editor"));
	}
}

namespace KK_Plugins.StudioCustomMasking
{
	[BepInPlugin("com.deathweasel.bepinex.studiocustommasking", "Studio Custom Masking", "1.0")]
	public class StudioCustomMaskingPlugin : BaseUnityPlugin
	{
		private void Awake() => Bars.Add(Bars.Work, null, Icons.WithHash("masking", 5u), () => Logger.LogInfo("Studio Custom Masking"));
	}
}

namespace StandIns
{
	[BepInPlugin("standins.buttons", "Plug-in buttons", "1.0")]
	public class ButtonsPlugin : BaseUnityPlugin
	{
		/// <summary>How many plain option buttons to add at load; set by the host before it loads.</summary>
		public static int Count;
		private static int added;

		private void Awake()
		{
			Bars.Add(Bars.Work, "Button Accessories", Icons.WithHash("accessories", 6u));
			Bars.Add(Bars.Work, "Button Work", Icons.WithHash("work", 2977329113u));
			Bars.Add(Bars.Work, "Button Unlisted", Icons.WithHash("unlisted", 7u));
			Bars.Add(Bars.Option, "Button Listed", Icons.WithHash("listed", 3117758943u));
			Bars.Add(Bars.Option, "Button Transparent", Icons.WithHash("transparent", 527163394u));
			Bars.Add(Bars.Option, "Button Remapped", Icons.WithHash("remapped", 2197261340u));
			Bars.Add(Bars.Option, "Button Unlisted", Icons.WithHash("unlisted", 8u));
			Add(Count);
		}
		public static void Add(int count)
		{
			for (int i = 0; i < count; i++, added++)
				Bars.Add(Bars.Option, "Button Plugin " + added, Icons.WithHash("plugin", 1000u + (uint)added));
		}
	}
}

namespace Unity.Python.Modules.Behaviors
{
	/// <summary>
	/// VNGE's behaviour: its option button (one of its listed icons; a later one replaces it) and, while shown
	/// (not at first), the SSS Builder window, drawn each frame from OnGUI.
	/// </summary>
	public class GuiBehavior : MonoBehaviour
	{
		public bool shown;
		public Rect windowRect = new Rect(10f, 300f, 320f, 400f);
		public int draws;

		public void AddButton() => Bars.Add(Bars.Option, "Button VNGE", Icons.WithHash("vnge", 2041851861u));
		private void Start() => AddButton();
		private void OnGUI()
		{
			if (shown)
				windowRect = GUI.Window(1234, windowRect, id => draws++, "SSS Builder v1.1", new GUIStyle());
		}
	}
}
