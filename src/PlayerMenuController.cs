/*
 * Drives a menu player character's face animation and its laugh sound pack. Awake builds one clip
 * entry per face name and hands the list to a layer controller built on the armature's animator.
 * Update and LateUpdate advance that controller each frame, and once a face clip other than NORMAL
 * reaches its end, the face is set back to NORMAL. OnDestroy unloads the sound pack that Awake
 * loaded, using the same name.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerMenuController : MonoBehaviour
{
	private DragonBone.DragonBoneArmature armature;
	private Animator animator;
	private AnimatorLayerController faceController;

	private void Awake()
	{
		armature = gameObject.GetComponentInChildren<DragonBone.DragonBoneArmature>();
		animator = armature.aniamtor;

		// Clip ids follow list order, and SetFaceType and LateUpdate cast between FaceType and
		// those ids, so the order of faceNames has to line up with the FaceType values.
		List<AnimatorLayerController.ClipInfo> clipInfos = new List<AnimatorLayerController.ClipInfo>();
		foreach (string name in Player.faceNames)
		{
			AddClipInfo(ref clipInfos, name);
		}
		faceController = new AnimatorLayerController(animator, 2, clipInfos);

		// The pack name comes from the GameObject's name, and OnDestroy rebuilds the same string
		// to unload it, so renaming the object in between would unbalance the two calls.
		SoundMgr.Instance.LoadSoundPack("Player_" + gameObject.name + "_Laugh");
	}

	private void AddClipInfo(ref List<AnimatorLayerController.ClipInfo> clipInfos, string name)
	{
		AnimatorLayerController.ClipInfo clipInfo = new AnimatorLayerController.ClipInfo();
		clipInfo.animName = name;
		clipInfo.extraInfo = null;
		clipInfos.Add(clipInfo);
	}

	public void SetFaceType(Player.FaceType type)
	{
		faceController.Play((int)type, true);
	}

	public void Update()
	{
		bool finished;
		faceController.Update(out finished);
	}

	public void LateUpdate()
	{
		faceController.PostUpdate();
		if (faceController.IsAtEndAnimation())
		{
			Player.FaceType curFaceType = (Player.FaceType)faceController.GetCurrentClipId();
			if (curFaceType != Player.FaceType.NORMAL)
			{
				SetFaceType(Player.FaceType.NORMAL);
			}
		}
	}

	public void OnDestroy()
	{
		SoundMgr.Instance.UnloadSoundPack("Player_" + gameObject.name + "_Laugh");
	}
}
