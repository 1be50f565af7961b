/*
 * Holds one SoundInfo for each UI event. It covers button clicks, pause and unpause, action phase
 * start and end, countdowns, purchases and claims, objective and new record banners, popups, back
 * and confirm, rescue, debrief, tutorial, error and splash sounds, plus main menu music.
 */
using UnityEngine;

public class UISoundpackDef : ScriptableObject
{
	public SoundDefine.SoundInfo buttonClick;
	public SoundDefine.SoundInfo pauseClick;
	public SoundDefine.SoundInfo unpauseClick;
	public SoundDefine.SoundInfo startActionPhase;
	public SoundDefine.SoundInfo endActionPhase;
	public SoundDefine.SoundInfo mainMenuMusic;
	public SoundDefine.SoundInfo countDown;
	/// <summary>
	/// The countdown that runs when unpausing has a separate sound.
	/// </summary>
	public SoundDefine.SoundInfo countDown_unPause;
	public SoundDefine.SoundInfo powerbarFull;
	public SoundDefine.SoundInfo powerUpMotobot;
	public SoundDefine.SoundInfo buyItem;
	public SoundDefine.SoundInfo claim;
	public SoundDefine.SoundInfo objectiveCompleteIn;
	public SoundDefine.SoundInfo objectiveCompleteOut;
	public SoundDefine.SoundInfo objectiveStartAP;
	public SoundDefine.SoundInfo popup;
	public SoundDefine.SoundInfo back;
	public SoundDefine.SoundInfo confirm;
	public SoundDefine.SoundInfo rescueBanner;
	public SoundDefine.SoundInfo rescueLight;
	public SoundDefine.SoundInfo newRecordIn;
	public SoundDefine.SoundInfo newRecordOut;
	public SoundDefine.SoundInfo debrief;
	public SoundDefine.SoundInfo tutorialCheckmark;
	public SoundDefine.SoundInfo error;
	public SoundDefine.SoundInfo splash;
}
