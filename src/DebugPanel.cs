/*
 * Holds inspector references for a debug overlay: a control panel, a toggle and a panel each for
 * FPS, section, player, sound, misc and tracking, text fields for several of those panels, and a
 * static Instance slot. The class itself has no logic.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : UIElement
{
	public RectTransform layoutRoot;

	public Text ShowControlButtonText;
	public GameObject ControlPanel;
	public GameObject FPSPanel;
	public GameObject SectionPanel;
	public GameObject PlayerPanel;
	public GameObject SoundPanel;
	public GameObject MiscPanel;
	public GameObject TrackingPanel;

	public Toggle FPSToggle;
	public Toggle SectionToggle;
	public Toggle PlayerToggle;
	public Toggle SoundToggle;
	public Toggle MiscToggle;
	public Toggle TrackingToggle;


	// FPS Panel
	public Text FPSTimeText;
	public Text FPSRateText;
	public Text FPSScreenText;

	// Player Panel
	public Text PlayerSpeedText;
	public Text PlayerStateText;

	// Section Panel
	public Text SectionCurrentText;
	public Text SectionLastSpawnText;
	public Text SectionLastSpawnInfoText;

	//Sound Panel
	public Transform SoundSFXHistoryRoot;
	public Text SoundSFXHistoryBaseText;
	public Text SoundMusicNameText;

	//Misc Panel
	public Text MiscText;

	public Text TryAgainTimesText;

	public static DebugPanel Instance = null;
}
