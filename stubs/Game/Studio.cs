// Stand-in for the game's studio classes (Assembly-CSharp.dll): the fields that the plug-in reads, filled by
// Manager.Scene.LoadStudio, and the dialogs, which build their UI in Awake from the game's sprites.
using UnityEngine;
using UnityEngine.UI;
using Dialog = Manager.Scene;

public class StudioScene : MonoBehaviour
{
	public static StudioScene Instance { get; private set; }
	public class DrawInfo
	{
		public Sprite[] spriteMenu, spriteWork, spriteMove, spriteColor, spriteOption, spriteCamera;
	}
	public class ModeInfo
	{
		public Sprite[] spriteModeMove, spriteModeRotate, spriteModeScale;
	}
	public class CameraInfo
	{
		public Sprite[] spriteCamera;
	}
	public class OptionCtrl
	{
		public Sprite[] spriteActive;
	}
	public DrawInfo drawInfo = new DrawInfo();
	public ModeInfo modeInfo = new ModeInfo();
	public CameraInfo cameraInfo = new CameraInfo();
	public OptionCtrl optionCtrl = new OptionCtrl();
	private void Awake() => Instance = this;
}

namespace Studio
{
	public class Studio : MonoBehaviour
	{
		public static Studio Instance { get; private set; }
		public LogoList logoList = new LogoList();
		public TreeNodeCtrl m_TreeNodeCtrl;
		public ManipulatePanelCtrl manipulatePanelCtrl = new ManipulatePanelCtrl();
		public SystemButtonCtrl systemButtonCtrl = new SystemButtonCtrl();
		public RouteControl routeControl = new RouteControl();
		public WorkspaceCtrl m_WorkspaceCtrl = new WorkspaceCtrl();
		private void Awake() => Instance = this;
	}
	public class LogoList
	{
		public Image imageLogo;
		public Sprite[] spriteLogo;
		public int index;
		public void UpdateLogo() => imageLogo.sprite = spriteLogo[index];
	}
	public class TreeNodeCtrl : MonoBehaviour { }
	public class ManipulatePanelCtrl
	{
		public class CharaPanelInfo
		{
			public MPCharCtrl mpCharCtrl = new MPCharCtrl();
		}
		public class LightPanelInfo
		{
			public MPLightCtrl mpLightCtrl = new MPLightCtrl();
		}
		public CharaPanelInfo charaPanelInfo = new CharaPanelInfo();
		public LightPanelInfo lightPanelInfo = new LightPanelInfo();
	}
	public class MPCharCtrl
	{
		public class StateInfo
		{
			public Sprite[] spriteVisible;
		}
		public class CostumeInfo
		{
			public CharaFileSort fileSort = new CharaFileSort();
		}
		public VoiceControl voiceControl = new VoiceControl();
		public StateInfo stateInfo = new StateInfo();
		public CostumeInfo costumeInfo = new CostumeInfo();
	}
	public class VoiceControl
	{
		public Sprite[] spriteRepeat, spriteExpansion;
		public VoiceRegistrationList voiceRegistrationList = new VoiceRegistrationList();
	}
	public class VoiceRegistrationList
	{
		public Sprite spriteDelete;
	}
	public class CharaFileSort
	{
		public Sprite[] spriteSort;
	}
	public class MPLightCtrl
	{
		public class BackgroundInfo
		{
			public Sprite[] sprit;
		}
		public BackgroundInfo backgroundInfoDirectional = new BackgroundInfo(), backgroundInfoPoint = new BackgroundInfo(), backgroundInfoSpot = new BackgroundInfo();
	}
	public class SystemButtonCtrl
	{
		public Sprite[] spriteExpansion;
		public Sprite spriteSave, spriteInit;
	}
	public class RouteControl
	{
		public Sprite[] spritePlay;
	}
	public class WorkspaceCtrl
	{
		public StudioScene studioScene;
	}
	public class TreeNodeObject : MonoBehaviour
	{
		public Sprite[] m_SpriteState, m_SpriteVisible;
	}
	public class OutsideSoundControl : MonoBehaviour
	{
		public Sprite[] spriteRepeat, spriteExpansion;
	}
	public class BGMControl : MonoBehaviour
	{
		public Sprite[] spriteRepeat, spriteExpansion;
	}
	public class ENVControl : MonoBehaviour
	{
		public Sprite[] spriteRepeat, spriteExpansion;
	}
	public class CharaList : MonoBehaviour
	{
		public CharaFileSort charaFileSort = new CharaFileSort();
	}

	public class BackgroundList : MonoBehaviour
	{
		private void Awake() => Dialog.AddImage(gameObject, "sp_sn_55_00_00");
		private void Start() { }
	}
	public class FrameList : MonoBehaviour
	{
		private void Awake() => Dialog.AddImage(gameObject, "sp_sn_55_00_00");
		private void Start() { }
	}
	public class PauseRegistrationList : MonoBehaviour
	{
		public Sprite spriteDelete;
		private void Awake()
		{
			Dialog.AddImage(gameObject, "sp_sn_23_00_06");
			spriteDelete = Dialog.Sprites["sp_sn_35_00_04"];
		}
	}
	public class CheckScene : MonoBehaviour
	{
		public Button buttonYes, buttonNo;
		private void Awake()
		{
			buttonYes = Dialog.AddButton(this, "Yes", "sp_sn_36_00_00");
			buttonNo = Dialog.AddButton(this, "No", "sp_sn_36_00_01");
		}
		private void Start() { }
	}
	public class ExitScene : MonoBehaviour
	{
		public Button yes, no;
		private void Awake()
		{
			Dialog.AddImage(Dialog.Child(this, "Canvas/Panel/Image"), "sp_sn_35_00_02");
			yes = Dialog.AddButton(this, "Canvas/Panel/Yes", "sp_sn_36_00_00");
			no = Dialog.AddButton(this, "Canvas/Panel/No", "sp_sn_36_00_01");
		}
		private void Start() { }
	}
	public class SceneLoadScene : MonoBehaviour
	{
		public Button buttonClose, buttonCancel, buttonLoad, buttonImport, buttonDelete;
		public Sprite spriteLoad, spriteImport, spriteDelete;
		private void Awake()
		{
			buttonClose = Dialog.AddButton(this, "Close", "sp_sn_09_00_01");
			buttonCancel = Dialog.AddButton(this, "Cancel", "sp_sn_38_00_00");
			buttonLoad = Dialog.AddButton(this, "Load", "sp_sn_38_00_01");
			buttonImport = Dialog.AddButton(this, "Import", "sp_sn_38_00_02");
			buttonDelete = Dialog.AddButton(this, "Delete", "sp_sn_38_00_03");
			spriteLoad = Dialog.Sprites["sp_sn_34_00_01"];
			spriteImport = Dialog.Sprites["sp_sn_34_00_02"];
			spriteDelete = Dialog.Sprites["sp_sn_35_00_00"];
		}
	}
	public class ShortcutMenuScene : MonoBehaviour
	{
		private void Awake() => Dialog.AddImage(Dialog.Child(this, "Canvas/Panel"), "sp_sn_50_00_00");
	}
}
