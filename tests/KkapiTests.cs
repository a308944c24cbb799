/*
 * Checks the KKAPI parts of the studio and of the HoneySelect2 maker, each in its own
 * Isolated.Run. It covers saving toolbar positions through private members of ToolbarDataStorage
 * reached by reflection, header buttons that hide and show rows, and the Fog header's sprite at
 * 1080 and 720. It also covers the maker sidebar's columns and bottom offsets for 8 and 11
 * toggles. The helpers find objects under the studio's Canvas Main Menu by path.
 */
using BepInEx.Configuration;
using Example;
using KKAPI.Studio.UI.Toolbars;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class KkapiTests
	{
		[Fact]
		public void SavedToolbarPositions_LeaveOutSharedKeysWithAWarning() => Isolated.Run(ToolbarBody);
		private static void ToolbarBody()
		{
			Program.Start(1080, kkapiVersion: "1.43");
			var type = typeof(ToolbarControlBase).Assembly.GetType("KKAPI.Studio.UI.Toolbars.ToolbarDataStorage");
			// _positionSetting is static, so GetValue takes null; Save writes through
			// SaveButtonPositions and then returns what was stored.
			var setting = (ConfigEntry<string>)type.GetField("_positionSetting", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			string Save(params ToolbarControlBase[] buttons)
			{
				type.GetMethod("SaveButtonPositions", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { buttons });
				return setting.Value;
			}
			var log = new StringWriter();
			// Console output is captured so that the warning about shared IDs can be read back.
			Console.SetOut(log);
			// The ID a:b is used twice, so both of its entries are dropped and only c is stored,
			// as its ID followed by its two numbers in argument order: c:0:2.
			Assert.Equal("c:0:2", Save(new ToolbarControlBase("a:b", 0, 0), new ToolbarControlBase("c", 0, 2), new ToolbarControlBase("a:b", 1, 0)));
			Assert.Contains("FixToolbarDataStorage] Toolbar button IDs used more than once: a:b. These settings will not be saved until the IDs are changed to be unique", log.ToString());
			// With unique IDs both entries are kept, ordered by ID rather than by argument, and
			// joined with |: a:0:1|b:2:0.
			Assert.Equal("a:0:1|b:2:0", Save(new ToolbarControlBase("b", 2, 0), new ToolbarControlBase("a", 0, 1)));
		}

		private static Button Header(string path) => GameObject.Find("StudioScene/Canvas Main Menu/" + path).GetComponent<Button>();
		/// <summary>
		/// GameObject.Find returns only active objects, so this reports whether the path is shown.
		/// </summary>
		private static bool Active(string path) => GameObject.Find("StudioScene/Canvas Main Menu/" + path) != null;

		[Fact]
		public void EtcButton_ShowsAndHidesTheRowsAfterEtc() => Isolated.Run(EtcBody);
		private static void EtcBody()
		{
			Program.Start(1080);
			const string content = "02_Manipulate/00_Chara/01_State/Viewport/Content/";
			Header(content + "Image Etc/Button").onClick.Invoke();
			Assert.Equal((false, false, true, true, true), (Active(content + "KKAPI Row 0"), Active(content + "KKAPI Row 1"), Active(content + "Etc"), Active(content + "Image Liquid"), Active(content + "State")));
			Header(content + "Image Etc/Button").onClick.Invoke();
			Assert.True(Active(content + "KKAPI Row 0") && Active(content + "KKAPI Row 1"));
		}

		[Fact]
		public void ScreenEffectHeaders_OfKkapiGroupsShowAndHideThem_KeepingTheirSpriteAt1()
		{
			Isolated.Run(ScreenEffectBody);
			Isolated.Run(ScreenEffect720Body);
		}
		private const string screenEffect = "04_System/01_Screen Effect/Screen Effect/Viewport/Content/";
		private static void ScreenEffect720Body()
		{
			Program.Start(720);
			var fog = Header(screenEffect + "Image Fog/Button");
			var sprite = fog.image.sprite;
			// At 720 the header's sprite must stay the same object through both clicks and, as
			// Assert.True on Object's bool conversion shows, must not be destroyed.
			fog.onClick.Invoke();
			Assert.Equal((false, sprite), (Active(screenEffect + "Fog"), fog.image.sprite));
			fog.onClick.Invoke();
			Assert.Equal((true, sprite), (Active(screenEffect + "Fog"), fog.image.sprite));
			Assert.True(sprite);
		}
		private static void ScreenEffectBody()
		{
			Program.Start(1080);
			var fog = Header(screenEffect + "Image Fog/Button");
			fog.onClick.Invoke();
			Assert.Equal((false, "sp_sn_09_00_05"), (Active(screenEffect + "Fog"), fog.image.sprite.name));
			fog.onClick.Invoke();
			Assert.Equal((true, "sp_sn_09_00_03"), (Active(screenEffect + "Fog"), fog.image.sprite.name));
			// Sun's header keeps the game's own listener alone; Grain holds no KKAPI control.
			Assert.Single(Header(screenEffect + "Image Sun/Button").onClick.m_Calls.m_RuntimeCalls);
			Assert.Empty(Header(screenEffect + "Image Grain/Button").onClick.m_Calls.m_RuntimeCalls);
		}

		[Fact]
		public void MakerSidebar_GrowsForMoreThanEightToggles() => Isolated.Run(Maker11Body, "HoneySelect2");
		/// <summary>
		/// Eleven toggles need 6 columns and lower both bottoms by 2 × 26 = 52, to -292 for
		/// DrawWindow and -282 for dwMain_AIAPI.
		/// </summary>
		private static void Maker11Body() => AssertSidebar(11, 6, -240f - 2 * 26f, -230f - 2 * 26f);
		[Fact]
		public void MakerSidebar_KeepsItsSizeForEightToggles() => Isolated.Run(Maker8Body, "HoneySelect2");
		private static void Maker8Body() => AssertSidebar(8, 4, -240f, -230f);
		[Fact]
		public void MakerSidebar_IsNotHookedWithoutKkapiSubscribers() => Isolated.Run(MakerUnhookedBody, "HoneySelect2");
		/// <summary>
		/// Setting the private static MakerFinishedLoading to null in the loaded callback removes
		/// its subscribers. With 11 toggles, the sidebar must then keep the 4 columns and offsets
		/// of the 8-toggle case.
		/// </summary>
		private static void MakerUnhookedBody() => AssertSidebar(11, 4, -240f, -230f, () => typeof(KKAPI.Maker.MakerAPI).GetField("MakerFinishedLoading", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null));
		private static void AssertSidebar(int toggles, int columns, float drawWindowBottom, float mainBottom, Action loaded = null)
		{
			Program.Start(1080, toggles, true, loaded: loaded);
			var drawWindow = GameObject.Find("CharaCustom/CustomControl/Canvas_AIAPI_Sidebar/DrawWindow").transform;
			Assert.Equal(columns, drawWindow.GetComponentInChildren<GridLayoutGroup>().constraintCount);
			Assert.Equal(drawWindowBottom, ((RectTransform)drawWindow).offsetMin.y);
			Assert.Equal(mainBottom, ((RectTransform)drawWindow.Find("dwMain_AIAPI")).offsetMin.y);
		}
	}
}
