// Stand-ins for the plug-ins whose panels and sprites the plug-in fixes: the camera plug-in, the eye-look
// adjuster, AdvIK, FKIK, the XR capture plug-in and the fashion line. Each InitUI is called by the host, as
// those plug-ins call it, after the studio has started.
using BepInEx;
using StandIns;
using UnityEngine;
using UnityEngine.UI;

namespace StandIns
{
	internal static class Kinematic
	{
		public const string Path = "StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic";

		public static GameObject Panel(string parent, string name, string sprite)
		{
			var panel = new GameObject(name, typeof(RectTransform));
			panel.transform.SetParent(GameObject.Find(parent).transform, false);
			((RectTransform)panel.transform).sizeDelta = new Vector2(200f, 300f);
			panel.AddComponent<Image>().sprite = Icons.Sprite(sprite, 9u);
			return panel;
		}
		public static Text Label(GameObject parent, string name, string text, float y = 0f)
		{
			var label = new GameObject(name, typeof(RectTransform), typeof(Text));
			label.transform.SetParent(parent.transform, false);
			label.transform.localPosition = new Vector3(0f, y, 0f);
			label.GetComponent<Text>().text = text;
			return label.GetComponent<Text>();
		}
	}
}

namespace MoarCamz
{
	[BepInPlugin("orange.spork.moarcamzplugin", "MoarCamz", "1.0")]
	public class MoarCamzPlugin : BaseUnityPlugin
	{
		private GameObject blankCameraPrefab;
		private Button ToggleCenterButton, LockOnButton, ToggleUIButton, PositionLockButton;
		private Image XZScroll, XScroll, YScroll, ZScroll, DScroll;

		private void Awake()
		{
			blankCameraPrefab = new GameObject("BlankCam", typeof(RectTransform));
			blankCameraPrefab.AddComponent<Image>().sprite = Icons.Sprite("blank_cam", 10u);
			Kinematic.Label(blankCameraPrefab, "CamNumText", "1");
			Button NewButton(string sprite)
			{
				var button = new GameObject(sprite, typeof(RectTransform), typeof(Image), typeof(Button));
				button.GetComponent<Image>().sprite = Icons.Sprite(sprite, 11u);
				return button.GetComponent<Button>();
			}
			Image NewImage(string sprite) => NewButton(sprite).image;
			ToggleCenterButton = NewButton("TargetSmall");
			LockOnButton = NewButton("LockOn");
			ToggleUIButton = NewButton("eye_small");
			PositionLockButton = NewButton("PosLock");
			XZScroll = NewImage("XZScroller");
			XScroll = NewImage("XScroller");
			YScroll = NewImage("YScroller");
			ZScroll = NewImage("ZScroller");
			DScroll = NewImage("DScroller");
		}
	}
}

namespace EyeLookAdjuster
{
	[BepInPlugin("orange.spork.eyelookadjuster", "Eye Look Adjuster", "1.0")]
	public class EyeLookAdjusterPlugin : BaseUnityPlugin { }

	public static class EyeLookAdjusterUI
	{
		public static void InitUI() => Kinematic.Panel(Kinematic.Path + "/02_LookAt", "Gaze Detail Details Panel", "gaze_panel");
	}
}

namespace AdvIKPlugin
{
	[BepInPlugin("orange.spork.advikplugin", "AdvIK", "1.0")]
	public class AdvIKPlugin : BaseUnityPlugin
	{
		public static class AdvIKGUI
		{
			/// <summary>Two panels, the second with options whose labels sit below its header.</summary>
			public static void InitUI()
			{
				Kinematic.Panel(Kinematic.Path, "AdvIK", "advik_panel");
				var panel = Kinematic.Panel(Kinematic.Path, "AdvIK", "advik_panel");
				Kinematic.Label(panel, "Shoulder Opts", "Shoulder", -40f);
				Kinematic.Label(panel, "Spine", "Spine", -60f);
			}
		}
	}
}

namespace KK_Plugins
{
	[BepInPlugin("com.deathweasel.bepinex.fkik", "FK and IK", "1.0")]
	public class FKIK : BaseUnityPlugin
	{
		public static class UI
		{
			public static void InitUI()
			{
				var panel = GameObject.Find(Kinematic.Path + "/FK & IK") ?? Kinematic.Panel(Kinematic.Path, "FK & IK", "fkik_panel");
				Kinematic.Label(panel, "Text FK", "FK");
				Kinematic.Label(panel, "Text IK", "IK");
			}
		}
	}
}

namespace XRCap
{
	/// <summary>Static sprites, on the plug-in type and on a nested one, two of them with listed hashes.</summary>
	[BepInPlugin("com.liu85.xrcap", "XR Capture", "1.0")]
	public class XRCapPlugin : BaseUnityPlugin
	{
		private static Sprite captureIcon = Icons.Sprite("capture", 2382756861u);
		private static Sprite otherIcon = Icons.Sprite("other", 12u);
		public static class Icons2
		{
			private static Sprite recordIcon = Icons.Sprite("record", 2613062726u);
		}
	}
}

namespace FashionLine
{
	[BepInPlugin("prolo.fashionline", "Fashion Line", "1.0")]
	public class FashionLinePlugin : BaseUnityPlugin
	{
		private static Texture2D iconBG;
		private void Awake() => iconBG = Icons.WithHash("iconBG", 13u);
	}
}
