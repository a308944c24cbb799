/*
 * Checks the kinematic panels, the eye-look panel, and the camera, XR and fashion-line sprites
 * that the plug-in replaces in other plug-ins. Each body starts Program at a height (720, 1080 or
 * 2160) that picks a texture scale. It then reads images by path under the kinematic panel, or
 * private fields by reflection. InitUI runs those plug-ins' UI builders again, so the kinematic
 * test can show the plug-in's changes are applied only once.
 */
using AdvIKPlugin;
using BepInEx.Bootstrap;
using Example;
using FixStudioToolbar;
using KK_Plugins;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Scene = Manager.Scene;

namespace Tests
{
	public class PanelTests
	{
		/// <summary>
		/// Ends in a slash for child paths; TrimEnd removes it when the panel itself is looked up.
		/// </summary>
		private const string kinematic = "StudioScene/Canvas Main Menu/02_Manipulate/00_Chara/02_Kinematic/";
		private static void InitUI()
		{
			EyeLookAdjuster.EyeLookAdjusterUI.InitUI();
			AdvIKPlugin.AdvIKPlugin.AdvIKGUI.InitUI();
			FKIK.UI.InitUI();
		}

		[Fact]
		public void KinematicPanels_AreSlicedAndLabelledOnce() => Isolated.Run(KinematicBody);
		private static void KinematicBody()
		{
			Program.Start(1080);
			// The last child named AdvIK is the options panel; its label's y and its height are
			// taken before InitUI runs again.
			var opts = GameObject.Find(kinematic.TrimEnd('/')).transform.Cast<Transform>().Last(child => child.name == "AdvIK");
			var label = opts.Find("Shoulder Opts");
			var (y, height) = (label.position.y, ((RectTransform)opts).sizeDelta.y);
			InitUI();
			var fk = GameObject.Find(kinematic + "00_FK").GetComponent<Image>();
			// At 1080, FK's background is sliced with border (4, 4, 4, 52) at 160 pixels per unit.
			Assert.Equal((Image.Type.Sliced, new Vector4(4f, 4f, 4f, 52f), 160f), (fk.type, fk.sprite.border, fk.sprite.pixelsPerUnit));
			// Each label begins with exactly one space before a non-space, so labelling twice
			// would fail the match.
			Assert.All(GameObject.Find(kinematic + "01_IK").GetComponentsInChildren<Text>().Concat(GameObject.Find(kinematic + "FK & IK").GetComponentsInChildren<Text>()), text => Assert.Matches("^ [^ ]", text.text));
			// The options panel's children went up by 20 × 1.5 and its height down by 25, once.
			Assert.Equal((y, height), (label.position.y, ((RectTransform)opts).sizeDelta.y));
			// The label sits -40 × 1.5 + 30 = -30 below the panel's position, and the height is
			// 300 - 25 = 275.
			Assert.Equal((-40f * 1.5f + 30f, 300f - 25f), (y - opts.position.y, height));
			var panels = GameObject.Find(kinematic.TrimEnd('/')).GetComponentsInChildren<Image>().Where(image => image.name == "AdvIK" || image.name == "FK & IK").ToArray();
			Assert.Equal(5, panels.Length);
			// Casting the sprite to bool checks that the Unity object still exists.
			Assert.All(panels, image => Assert.Equal((Image.Type.Sliced, 128, new Vector4(4f, 4f, 4f, 52f), true), (image.type, image.sprite.texture.width, image.sprite.border, (bool)image.sprite)));
		}

		[Fact]
		public void EyeLookPanel_IsBuiltFromTheAtlasRowsAsTheLoopSays() => Isolated.Run(EyeLookBody);
		private static void EyeLookBody()
		{
			Program.Start(720);
			var image = GameObject.Find(kinematic + "02_LookAt/Gaze Detail Details Panel").GetComponent<Image>();
			Assert.Equal(("gaze_panel", 192, 29, new Vector4(2f, 2f, 2f, 26f), 80f, Image.Type.Sliced), (image.sprite.name, image.sprite.texture.width, image.sprite.texture.height, image.sprite.border, image.sprite.pixelsPerUnit, image.type));
			// Rows 0-1 and 85-111 of the 152 × 112 block at (142, 1183); in each, pixel 2 is stretched 19 wide and pixel 149 23 wide.
			int Column(int c) => c < 2 ? c : c < 21 ? 2 : c < 167 ? c - 18 : c < 190 ? 149 : c - 40;
			// Row r < 2 maps to 1183 + r, and later rows to r + 83 more, so row 2 reads 1268. Red
			// holds x's low byte, green y's low byte, and blue x >> 8 in the low nibble with y >>
			// 8 in the high nibble.
			var expected = Enumerable.Range(0, 29 * 192).Select(i => (x: 142 + Column(i % 192), y: 1183 + (i / 192 < 2 ? i / 192 : i / 192 + 83))).Select(p => new Color32((byte)p.x, (byte)p.y, (byte)(p.x >> 8 | p.y >> 8 << 4), 255));
			Assert.Equal(expected, LanguageTests.Pixels(image.sprite.texture));
		}

		/// <summary>
		/// Private fields read by reflection: MoarCamz's blank camera prefab, FashionLine's static
		/// iconBG, and any sprite field, static or not.
		/// </summary>
		private static Sprite BlankCamera(Component moarCamz) => ((GameObject)moarCamz.GetType().GetField("blankCameraPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(moarCamz)).GetComponent<Image>().sprite;
		private static Texture2D IconBG() => (Texture2D)typeof(FashionLine.FashionLinePlugin).GetField("iconBG", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		private static Sprite Field(Type type, string name, object instance = null) => (Sprite)type.GetField(name, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).GetValue(instance);

		[Fact]
		public void CameraXrAndFashionLineSprites_AreReplacedAtTheirScales()
		{
			Isolated.Run(Scale4Body);
			Isolated.Run(Scale2Body);
			Isolated.Run(Scale1Body);
		}
		private static void Scale4Body()
		{
			// At 2160 the blank camera is 128 wide with 400 pixels per unit.
			Program.Start(2160);
			var moarCamz = Chainloader.PluginInfos["orange.spork.moarcamzplugin"].Instance;
			Button Button(string name) => (Button)moarCamz.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(moarCamz);
			var blank = BlankCamera(moarCamz);
			Assert.Equal(("blank_cam", "blank_cam", 128, 400f), (blank.name, blank.texture.name, blank.texture.width, blank.pixelsPerUnit));
			// The two buttons share one sprite object.
			Assert.Same(Button("ToggleCenterButton").image.sprite, Button("LockOnButton").image.sprite);
			Assert.Equal(new[] { "TargetSmall", "eye_small", "PosLock" }, new[] { "ToggleCenterButton", "ToggleUIButton", "PositionLockButton" }.Select(name => Button(name).image.sprite.name));
			Assert.Equal(128, ((Image)moarCamz.GetType().GetField("DScroll", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(moarCamz)).sprite.texture.width);
			// Canvas scale 3 over 1.5 gives the XR sprites x2.
			var xr = typeof(XRCap.XRCapPlugin);
			Assert.Equal((64, 64, 32), (Field(xr, "captureIcon").texture.width, Field(xr.GetNestedType("Icons2"), "recordIcon").texture.width, Field(xr, "otherIcon").texture.width));
			var iconBG = IconBG();
			Assert.Equal(("iconBG", 64), (iconBG.name, iconBG.width));
		}
		private static void Scale2Body()
		{
			Program.Start(1080);
			// At 1080 the capture icon is 32 wide.
			Assert.Equal(32, Field(typeof(XRCap.XRCapPlugin), "captureIcon").texture.width);
		}
		private static void Scale1Body()
		{
			Program.Start(720);
			var moarCamz = Chainloader.PluginInfos["orange.spork.moarcamzplugin"].Instance;
			var blank = BlankCamera(moarCamz);
			var iconBG = IconBG();
			// At 720 the blank camera and iconBG are 32 wide, and the sprite has 100 pixels per
			// unit.
			Assert.Equal((32, 100f, 32), (blank.texture.width, blank.pixelsPerUnit, iconBG.width));
		}
	}
}
