using BepInEx.Bootstrap;
using FixStudioToolbar;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	/// <summary>
	/// The start: does the BepInEx loader's part in the stand-in game and no more, then prints what the plug-in
	/// did. Arguments: Screen.height (1080), plug-in buttons (0; the sidebar's toggles in the maker), "maker" for
	/// the maker's process, and the KKAPI version to stand in for (1.42).
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			var maker = args.Length > 2 && args[2] == "maker";
			var before = Start(args.Length > 0 ? int.Parse(args[0]) : 1080, args.Length > 1 ? int.Parse(args[1]) : 0, maker, args.Length > 3 ? args[3] : null);
			Print(before, maker);
		}

		/// <summary>
		/// Sets the process up, loads the studio scene (or, a frame after the plug-ins, the maker's), loads the
		/// stand-in plug-ins and FixStudioToolbar through the stand-in loader, and runs frames until the
		/// plug-in's Start and its first layout pass are done (loaded is called between), then calls the panel
		/// plug-ins' InitUI. Returns each Image's sprite before the plug-ins.
		/// </summary>
		public static Dictionary<Image, Sprite> Start(int height, int buttons = 0, bool maker = false, string kkapiVersion = null, Action loaded = null)
		{
			Application.productName = maker ? "HoneySelect2" : "StudioNEOV2";
			Screen.height = height;
			if (!maker)
				Manager.Scene.LoadStudio();
			var before = Resources.FindObjectsOfTypeAll<Image>().ToDictionary(image => image, image => image.sprite);
			StandIns.ButtonsPlugin.Count = buttons;
			if (!maker)
				new GameObject("VNGE").AddComponent<Unity.Python.Modules.Behaviors.GuiBehavior>();
			Load(kkapiVersion);
			loaded?.Invoke();
			Engine.RunFrame();
			if (maker)
				Manager.Scene.LoadMaker(buttons);
			Engine.RunFrames(3);
			if (!maker)
			{
				// As those plug-ins do once the studio has started.
				EyeLookAdjuster.EyeLookAdjusterUI.InitUI();
				AdvIKPlugin.AdvIKPlugin.AdvIKGUI.InitUI();
				KK_Plugins.FKIK.UI.InitUI();
			}
			return before;
		}
		private static void Load(string kkapiVersion)
		{
			Chainloader.Start(new[] { typeof(KKAPI.KoikatuAPI).Assembly, typeof(XUnity.AutoTranslator.Plugin.Core.AutoTranslationPlugin).Assembly, typeof(FixStudioToolbarPlugin).Assembly });
			if (kkapiVersion != null)
				Chainloader.PluginInfos["marco.kkapi"].Metadata.Version = new Version(kkapiVersion);
		}
		private static void Print(Dictionary<Image, Sprite> before, bool maker)
		{
			Console.WriteLine($"TextureScale: {FixStudioToolbarPlugin.TextureScale}");
			Console.WriteLine($"Language: {FixStudioToolbarPlugin.Language}");
			Console.WriteLine($"NumberOfOptionCols: {FixStudioToolbarPlugin.NumberOfOptionCols}, NumberOfOptionRows: {FixStudioToolbarPlugin.NumberOfOptionRows}, OptionRect: {FixStudioToolbarPlugin.OptionRect}");
			Console.WriteLine($"Studio sprites now from loaded textures: {before.Count(pair => pair.Key && pair.Key.sprite != pair.Value)} of {before.Count}");
			var kinematic = GameObject.Find("StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic");
			if (kinematic)
				Console.WriteLine("Sliced kinematic panels: " + string.Join(", ", kinematic.GetComponentsInChildren<Image>().Where(image => image.type == Image.Type.Sliced).Select(image => image.name)));
			const string screenEffect = "StudioScene/Canvas Main Menu/04_System/01_Screen Effect/Screen Effect/Viewport/Content/";
			var fog = GameObject.Find(screenEffect + "Image Fog/Button");
			for (var click = 1; fog && click <= 2; click++)
			{
				fog.GetComponent<Button>().onClick.Invoke();
				Console.WriteLine($"Fog header, click {click}: group shown {(bool)GameObject.Find(screenEffect + "Fog")}, sprite {fog.GetComponent<Image>().sprite?.name ?? "none"}");
			}
			if (maker)
			{
				var drawWindow = GameObject.Find("CharaCustom/CustomControl/Canvas_AIAPI_Sidebar/DrawWindow");
				Console.WriteLine($"Maker sidebar: offsetMin {((RectTransform)drawWindow.transform).offsetMin}, columns {drawWindow.GetComponentInChildren<GridLayoutGroup>().constraintCount}");
			}
			Console.WriteLine("DependencyErrors: " + (Chainloader.DependencyErrors.Count == 0 ? "none" : string.Join("; ", Chainloader.DependencyErrors)));
		}
	}
}
