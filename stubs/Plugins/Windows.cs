// Stand-ins for the plug-ins whose windows the option bar's layout pass moves: the pose editor, the animation
// controller, the character randomizer, the outfit painter and the move controller, each window starting left
// of the bar; and for the pose loader, whose option-bar button is a KKAPI GUI entry.
using BepInEx;
using KKAPI.Maker.UI;
using StandIns;
using UnityEngine;
using UnityEngine.UI;

namespace HSPE
{
	[BepInPlugin("com.joan6694.illusionplugins.poseeditor", "HSPE", "2.12.0")]
	public class HSPE : BaseUnityPlugin
	{
		private void Awake()
		{
			gameObject.AddComponent<MainWindow>();
			Bars.Add(Bars.Option, "Button HSPE", Icons.WithHash("hspe", 1u));
		}
	}

	public class MainWindow : MonoBehaviour
	{
		private Canvas _ui;
		private void Awake()
		{
			_ui = new GameObject("HSPECanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
			foreach (var (name, x) in new[] { ("BG", 100f), ("Options Window", 400f) })
			{
				var window = new GameObject(name, typeof(RectTransform));
				window.transform.SetParent(_ui.transform, false);
				window.transform.position = new Vector3(x, 500f, 0f);
			}
		}
	}
}

namespace KK_Plugins
{
	[BepInPlugin("com.deathweasel.bepinex.animationcontroller", "Animation Controller", "2.3")]
	public class AnimationController : BaseUnityPlugin
	{
		private Rect AnimGUI = new Rect(50f, 300f, 300f, 200f);
	}
}

namespace CharacterRandomizer
{
	[BepInPlugin("orange.spork.characterrandomizer", "Character Randomizer", "1.0.0")]
	public class CharacterRandomizerPlugin : BaseUnityPlugin
	{
		private void Awake() => gameObject.AddComponent<CharacterRandomizerStudioGUI>();
	}

	public class CharacterRandomizerStudioGUI : MonoBehaviour
	{
		private Rect windowRect = new Rect(60f, 200f, 300f, 400f);
	}
}

namespace OutfitPainter
{
	[BepInPlugin("orange.spork.outfitpainter", "Outfit Painter", "1.0.0")]
	public class OutfitPainterPlugin : BaseUnityPlugin
	{
		private void Awake() => gameObject.AddComponent<OutfitPainterStudioGUI>();
	}

	public class OutfitPainterStudioGUI : MonoBehaviour
	{
		private Rect windowRect = new Rect(70f, 100f, 300f, 400f);
	}
}

namespace MoveController
{
	[BepInPlugin("mikke.MoveControllerAI", "Move Controller", "1.0.0")]
	public class MoveControllerPlugin : BaseUnityPlugin
	{
		private void Awake()
		{
			new GameObject("MoveCtrlWindow").AddComponent<MoveCtrlWindow>();
			Bars.Add(Bars.Option, "Button Object", Icons.WithHash("move", 2u), () => FindObjectOfType(typeof(MoveCtrlWindow)));
		}
	}

	public class MoveCtrlWindow : MonoBehaviour
	{
		private Canvas GUI;
		private void Awake()
		{
			GUI = new GameObject("MoveCtrlCanvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
			var panel = new GameObject("MovePanel", typeof(RectTransform));
			panel.transform.SetParent(GUI.transform, false);
			((RectTransform)panel.transform).sizeDelta = new Vector2(200f, 300f);
			panel.transform.position = new Vector3(150f, 400f, 0f);
		}
	}
}

namespace PoseLoader
{
	[BepInPlugin("com.toppac.PoseLoader", "Pose Loader", "1.0.0")]
	public class PoseLoaderPlugin : BaseUnityPlugin
	{
		private BaseGuiEntry _toolBarToggle;
		private void Awake() => _toolBarToggle = new BaseGuiEntry { ControlObject = Bars.Add(Bars.Option, "PoseLoaderToggle", Icons.WithHash("pose", 3u))?.gameObject };
	}
}
