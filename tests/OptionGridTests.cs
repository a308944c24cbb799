/*
 * Checks how option buttons from other plug-ins are laid out as a grid on the system menu, and how
 * plug-in windows are moved to the right of that grid. Program.Start takes the screen height and a
 * count of extra buttons. ButtonsPlugin.Add adds buttons later, and Engine.RunFrames lets the next
 * layout pass run. Positions and Field read button positions and private fields by reflection, so
 * the asserts can check grid cells, rects, events and window positions.
 */
using BepInEx.Bootstrap;
using Example;
using FixStudioToolbar;
using StandIns;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Python.Modules.Behaviors;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class OptionGridTests
	{
		/// <summary>
		/// World positions of every Button under 01_Button that GetComponentsInChildren returns, in
		/// hierarchy order.
		/// </summary>
		private static Vector3[] Positions() => GameObject.Find("StudioScene/Canvas System Menu/01_Button").GetComponentsInChildren<Button>().Select(button => button.transform.position).ToArray();
		/// <summary>
		/// Reads a private instance field by name; a missing field makes GetField return null and
		/// the call throw.
		/// </summary>
		private static T Field<T>(object instance, string name) => (T)instance.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(instance);

		[Fact]
		public void ManyPluginButtons_FormAGridWithTheStockButtonsInTheLastTwoColumns() => Isolated.Run(GridBody);
		private static void GridBody()
		{
			// Sixty extra buttons.
			Program.Start(1080, 60);
			// 11 stock, 60 plain and 8 other plug-in buttons; 20 fit in a column.
			Assert.Equal((4, 20, 79), (FixStudioToolbarPlugin.NumberOfOptionCols, FixStudioToolbarPlugin.NumberOfOptionRows, FixStudioToolbarPlugin.NumberOfOptionButtons));
			// Origin (30, -18). The width is three spans of 51 plus one 48 button, and the height
			// is 19 spans plus 48, which fits 4 columns by 20 rows.
			Assert.Equal(new Rect(30f, -18f, 3 * 51f + 48f, 19 * 51f + 48f), FixStudioToolbarPlugin.OptionRect);
			var stock = FixStudioToolbarPlugin.DefaultOptionButtons.Select((button, k) => (button.transform.position.x, button.transform.position.y)).ToArray();
			// Stock button k sits in column 2 + k % 2 and row k / 2, e.g. k = 5 gives column 3,
			// row 2, at (183, 132).
			Assert.Equal(Enumerable.Range(0, 11).Select(k => (30f + (2 + k % 2) * 51f, 30f + k / 2 * 51f)), stock);
			// Subtracting the origin of 30 and dividing by the span of 51 maps each button to a
			// cell; the next asserts require 79 distinct cells inside the 4 × 20 grid.
			var cells = Positions().Select(position => ((int)(position.x - 30f) / 51, (int)(position.y - 30f) / 51)).ToArray();
			Assert.Equal(79, cells.Distinct().Count());
			Assert.All(cells, cell => Assert.True(cell.Item1 >= 0 && cell.Item1 < 4 && cell.Item2 >= 0 && cell.Item2 < 20));
		}

		[Fact]
		public void TwoColumnsOrKkapi143_MoveNoButton()
		{
			Isolated.Run(TwoColumnsBody);
			Isolated.Run(Kkapi143Body);
		}
		private static void TwoColumnsBody()
		{
			Program.Start(1080, 10);
			Assert.Equal(2, FixStudioToolbarPlugin.NumberOfOptionCols);
			// With 10 extra buttons the grid stays two columns, so every x is 30 or 81.
			Assert.All(Positions(), position => Assert.Contains(position.x, new[] { 30f, 81f }));
		}
		private static void Kkapi143Body()
		{
			// With kkapi 1.43 the grid size is still computed, but no button leaves the first two
			// columns.
			Program.Start(1080, 60, kkapiVersion: "1.43");
			Assert.Equal((4, 20), (FixStudioToolbarPlugin.NumberOfOptionCols, FixStudioToolbarPlugin.NumberOfOptionRows));
			Assert.All(Positions(), position => Assert.Contains(position.x, new[] { 30f, 81f }));
		}

		[Fact]
		public void LayoutPass_MovesEachPluginWindowRightOfTheBarOnce() => Isolated.Run(WindowsBody);
		private static void WindowsBody()
		{
			Program.Start(1080, 60);
			var plugins = Chainloader.PluginInfos;
			var hspe = Field<Canvas>(plugins["com.joan6694.illusionplugins.poseeditor"].Instance.GetComponent<HSPE.MainWindow>(), "_ui").transform;
			var animation = plugins["com.deathweasel.bepinex.animationcontroller"].Instance;
			var moveCtrl = Field<Canvas>(UnityEngine.Object.FindObjectOfType(typeof(MoveController.MoveCtrlWindow)), "GUI").transform.Find("MovePanel");
			var randomizer = plugins["orange.spork.characterrandomizer"].Instance.GetComponent<CharacterRandomizer.CharacterRandomizerStudioGUI>();
			var painter = plugins["orange.spork.outfitpainter"].Instance.GetComponent<OutfitPainter.OutfitPainterStudioGUI>();
			// The pose editor's background goes to 234 and its options window to 300 further
			// right.
			Assert.Equal((234f, 534f), (hspe.Find("BG").position.x, hspe.Find("Options Window").position.x));
			// The rect's y is 1080 + 18 - 271 = 827.
			Assert.Equal(new Rect(234f, 1080f + 18f - 271f, 300f, 200f), Field<Rect>(animation, "AnimGUI"));
			Assert.Equal((237f, 237f), (Field<Rect>(randomizer, "windowRect").x, Field<Rect>(painter, "windowRect").x));
			// 231 + 100 + 3 = 334.
			Assert.Equal(231f + 100f + 3f, moveCtrl.position.x);
			// Moved back, the windows stay where they are through the next pass.
			moveCtrl.position = new Vector3(0f, 0f, 0f);
			// Thirty more buttons widen the grid to six columns, yet the window left at 0 is not
			// moved again.
			ButtonsPlugin.Add(30);
			Engine.RunFrames(2);
			Assert.Equal(6, FixStudioToolbarPlugin.NumberOfOptionCols);
			Assert.Equal(0f, moveCtrl.position.x);
		}

		[Fact]
		public void LaterButtons_RaiseTheGrowthEventsOnceEvenPastAThrowingHandler() => Isolated.Run(EventsBody);
		private static void EventsBody()
		{
			Program.Start(1080, 10);
			var heard = new List<string>();
			// This handler throws; the handler added after it still runs, as `heard` shows.
			FixStudioToolbarPlugin.AddOptionColumns += (count, rect) => throw new InvalidOperationException();
			FixStudioToolbarPlugin.AddOptionColumns += (count, rect) => heard.Add($"columns {count} {rect.width}");
			FixStudioToolbarPlugin.AddOptionRows += (count, rect) => heard.Add($"rows {count} {rect.height}");
			ButtonsPlugin.Add(40);
			Engine.RunFrames(2);
			// The 70th button keeps the 4 × 18 grid, so neither event is raised again.
			ButtonsPlugin.Add(1);
			Engine.RunFrames(2);
			// 69 buttons, then 70: four columns of 18 rows either way.
			Assert.Equal(new[] { "rows 18 915", "columns 4 201" }, heard);
			Assert.Equal(70, FixStudioToolbarPlugin.NumberOfOptionButtons);
		}

		[Fact]
		public void SssBuilderWindow_KeptRightOfTheBarForTwoDrawsAndRestoredAfterAHiddenFrame() => Isolated.Run(SssBuilderBody);
		private static void SssBuilderBody()
		{
			Program.Start(1080, 60);
			var vnge = UnityEngine.Object.FindObjectOfType(typeof(GuiBehavior)) as GuiBehavior;
			vnge.shown = true;
			Engine.RunFrame();
			// At GUI scale 1 the window is kept at the bar's edge, 231.
			Assert.Equal(231f, vnge.windowRect.x);
			// Under a GUI scale of 2, the bar's edge is twice as far.
			GUI.matrix = new Matrix4x4 { m00 = 2f };
			vnge.windowRect.x = 5f;
			Engine.RunFrame();
			// 231 × 2 = 462.
			Assert.Equal(462f, vnge.windowRect.x);
			vnge.windowRect.x = 5f;
			Engine.RunFrame();
			// After two draws the window is no longer moved, so the x of 5 set above stays.
			Assert.Equal(5f, vnge.windowRect.x);
			vnge.shown = false;
			Engine.RunFrame();
			vnge.shown = true;
			vnge.windowRect.x = 300f;
			Engine.RunFrame();
			// After the hidden frame, the x of 5 comes back in place of 300, and draws counts the
			// four shown frames.
			Assert.Equal((5f, 4), (vnge.windowRect.x, vnge.draws));
		}
	}
}
