/*
 * Runs an orthographic camera rig and the screenshot-based overlays drawn over it. Init caches the
 * child camera and two edge anchors, so it must run before any other member. Each simulation step,
 * Run moves the camera-state machine on, eases zoom, and builds a target from the followed object
 * plus offset, vertical lock and shake. Follow then moves position toward that target.
 * SyncPosition blends the previous and current step by a ratio into displayPosition and
 * displayZoom, which SetDisplayPosition and SetDisplayZoom push to the transforms, the camera and
 * Game. SetState applies per-mode offset, lock and zoom presets, and Run later returns the timed
 * and gameplay-bound modes to Normal.
 */
using System;
using UnityEngine;

public class GameCamera : MonoBehaviour {
    public const float CAMERA_PLAYER_OFFSET_X = 4.0f;
    public const float CAMERA_PLAYER_OFFSET_Y = 0.8f;
    public const float CAMERA_LOCK_Y = 5.0f;
    public const float CAMERA_MENU_LOCK_Y = 4.5f;
    public const float CAMERA_CAP_LOCK_Y = 13.5f;
    public const float CAMERA_OVER_CAP_MAX_MOVE = 1.5f;
    public const float CAMERA_PLAYER_DASH_OFFSET_X = 6.5f;
    public const float CAMERA_PLAYER_MOTOBOT_OFFSET_X = 8.0f;
    public const float CAMERA_PLAYER_AIRSTRIKE_OFFSET_X = 6.0f;
    public const float CAMERA_SUPRISE_TIME = 1.0f;
    public const float CAMERA_SWIPEDOWN_TIME = 0.2f;
    public const float CAMERA_MENU_END_TIME = 1.0f;

    private Transform cachedTransform;

    private Camera mainCamera;
    private string mainCameraEnvName;
    /// <summary>
    /// Culling mask read from the camera at Init; environment layer bits are always rebuilt onto
    /// this copy, so at most one environment layer is enabled at a time.
    /// </summary>
    private int baseCullingMask;
    private CameraBlit cameraBlit;
    private LevelObject followTarget;
    /// <summary>
    /// Derived from halfScreenW and the screen aspect in Init, so that the vertical extent matches
    /// the horizontal one.
    /// </summary>
    private float halfScreenH;
    private Vector2 targetOffset;

    /// <summary>
    /// While lockY is set, Run replaces the target's y with y, raised by how far the target exceeds
    /// capYLock, and by no more than overCapMaxMove.
    /// </summary>
    private bool lockY;
    private float y;
    private float capYLock;
    private float overCapMaxMove;

    /// <summary>
    /// position is the simulated camera centre; oldPosition is its value one Run earlier;
    /// displayPosition is the blended value actually applied to the transform.
    /// </summary>
    private Vector2 position;
    private Vector2 oldPosition;
    private Vector2 displayPosition;
    private float z;

    private Vector2 followPosition;
    private Vector2 targetPosition;
    private Vector2 oldTargetPosition;
    /// <summary>
    /// Rate handed to the GameUtility smoothing calls for lerp modes 0 and 1.
    /// </summary>
    private float positionSmoothing;
    private float timeStep;

    private Transform leftBound;
    private Transform rightBound;
    /// <summary>
    /// Half the visible width in world units at zoom 1; Init and UpdateCameraZoom place the edge
    /// anchors at plus and minus this value times the zoom.
    /// </summary>
    public float halfScreenW = 20;
    private Vector3 startPosition;

    private const float MAX_ZOOM = 1.2f;
    private float zoom;
    private float oldZoom;
    private float targetZoom;
    private float displayZoom;
    private float zoomSmoothing;

    /// <summary>
    /// Units per second used by lerp mode 2.
    /// </summary>
    private float lerpTowardSpeed;

    private float shakeAmount;
    private float shakeTime;
    private float shakeCurTime;

    /// <summary>
    /// When set, Run skips the follow offset and snaps straight to the target, and Reset does
    /// nothing.
    /// </summary>
    private bool fixTarget;
    private float timeScale;

    /// <summary>
    /// cameraStateTimer counts up to cameraStateTime for the timed states (Suprise, SwipeDown,
    /// MenuEnd).
    /// </summary>
    private CameraState state;
    private float cameraStateTimer;
    private float cameraStateTime;
    
    /// <summary>
    /// Selects the follow strategy: 0 is constant-velocity smoothing, 1 is plain smoothing, 2 is
    /// MoveTowards. Any other value leaves position unchanged in Follow, and SyncPosition then
    /// shows position directly.
    /// </summary>
    private int lerpMode;
    
    /// <summary>
    /// When true, x and y are smoothed as independent scalars rather than as one vector.
    /// </summary>
    private bool useSeparatedLerpVelocityComponent;
    
    public void Init() {
        cachedTransform = this.transform;

        // Example: with halfScreenW 20 on a 1920x1080 screen, halfScreenH is 20 * 1080 / 1920 =
        // 11.25.
        halfScreenH = halfScreenW * Screen.height / Screen.width;
        followTarget = null;
        // The rig's placement at Init becomes the home position that Reset returns to.
        startPosition = this.cachedTransform.localPosition;
        z = startPosition.z;
        position = startPosition;
        oldPosition = position;
        followPosition = position;
        targetPosition = position;
        oldTargetPosition = position;

        // SetDisplayPosition needs cachedTransform and halfScreenH, which are set above, and it
        // already reports bounds to Game.Instance.
        SetDisplayPosition(position);

        // The child transforms named LeftBound, RightBound and MainCamera must exist, because the
        // lines below use them without null checks.
        leftBound = this.cachedTransform.Find("LeftBound");
        rightBound = this.cachedTransform.Find("RightBound");

        Transform mainCameraTransform = this.cachedTransform.Find("MainCamera");
        mainCamera = mainCameraTransform.GetComponent<Camera>();

        baseCullingMask = mainCamera.cullingMask;

        cameraBlit = mainCameraTransform.GetComponent<CameraBlit>();
        cameraBlit.Init();

        mainCameraEnvName = string.Empty;

        // Start the anchors at the screen edges for zoom 1; UpdateCameraZoom keeps them there as
        // the zoom changes.
        Vector3 leftBoundLocalPosition = leftBound.localPosition;
        leftBoundLocalPosition.x = -halfScreenW;
        leftBound.localPosition = leftBoundLocalPosition;

        Vector3 rightBoundLocalPosition = rightBound.localPosition;
        rightBoundLocalPosition.x = halfScreenW;
        rightBound.localPosition = rightBoundLocalPosition;

        targetOffset = Vector2.zero;
        lockY = false;

        fixTarget = false;
        zoom = targetZoom = 1.0f;
        oldZoom = zoom;
        
        // Pushes zoom 1 to the camera's orthographic size and the anchors right away, before any
        // Run.
        SetDisplayZoom(zoom);

        shakeAmount = 0;
        shakeTime = 0;

        positionSmoothing = 20.0f;
        zoomSmoothing = 5.0f;

        lerpTowardSpeed = 20.0f;

        timeScale = 1.0f;

        lerpMode = 0;
        
        useSeparatedLerpVelocityComponent = true;
        
        // Normal sets the default follow offset, the vertical lock and target zoom 1.
        SetState(CameraState.Normal);
    }

    public void SetActiveCameraBlit(bool value) {
        cameraBlit.enabled = value;
    }

    public void HideCamera() {
        // A zero mask renders no layers; ShowCamera rebuilds the mask from baseCullingMask and the
        // stored environment name.
        mainCamera.cullingMask = 0;
    }

    public void ShowCamera() {
        SetCameraEnvName(mainCameraEnvName, true);
    }

    public void SetCameraEnvName(string name, bool force = false) {
        // Skips the rebuild when the name is unchanged; ShowCamera forces it because HideCamera
        // zeroed the mask without changing the name.
        if (!name.Equals(mainCameraEnvName) || force) {
            int mask = baseCullingMask;

            // disable mask for previous environment name
            if (!string.IsNullOrEmpty(mainCameraEnvName)) {
                // Clears the previous environment's layer bit from the base copy before the new
                // one is added.
                mask &= ~(1 << LayerMask.NameToLayer(mainCameraEnvName));
            }

            mainCameraEnvName = name;

            // enable mask for current environment name
            if (!string.IsNullOrEmpty(mainCameraEnvName)) {
                mask |= (1 << LayerMask.NameToLayer(mainCameraEnvName));
            }

            mainCamera.cullingMask = mask;
        }
    }
    
    public void ActivateBlitEnvTransition(Vector2 startPositionEnvironment) {
        // Captures the current view first, so the blit has an image of the old environment to
        // transition from.
        cameraBlit.ActivateEnvTransition(startPositionEnvironment, GetScreenShot());
    }
    
    public void ActivateBlitFakeScreen() {
		cameraBlit.ActivateFakeScreen(GetScreenShot());
    }
	
	public void DeactivateBlit() {
	    cameraBlit.Deactivate();
	}

    /// <summary>
    /// The order matters: the screenshot is taken while the camera still renders, then the live
    /// view is hidden, then the blit shows the captured frame.
    /// </summary>
    public void StartFakeScreenMode() {
        ActivateBlitFakeScreen();
        HideCamera();
        SetActiveCameraBlit(true);
    }

    /// <summary>
    /// Reverses StartFakeScreenMode: the blit is stopped, the environment-aware mask is restored,
    /// and the blit component is disabled.
    /// </summary>
    public void EndFakeScreenMode() {
        DeactivateBlit();
        ShowCamera();
        SetActiveCameraBlit(false);
    }

    public void SetEnvironmentOverlayNormalizedTime(float normalizedTime) {
        cameraBlit.SetNormalizedTime(normalizedTime);
    }
    
    /// <summary>
    /// Restarts the shake each call; Run shrinks its strength linearly from amount to zero over
    /// time.
    /// </summary>
    public void Shake(float amount, float time) {
        shakeAmount = amount;
        shakeTime = time;
        shakeCurTime = time;
    }

    /// <summary>
    /// Extents at the widest allowed zoom, matching what SetDisplayPosition reports to Game.
    /// </summary>
    public float GetMaxHalfScreenW() {
        return halfScreenW * MAX_ZOOM;
    }

    public float GetMaxHalfScreenH() {
        return halfScreenH * MAX_ZOOM;
    }

    public float GetHalfScreenW() {
        return halfScreenW;
    }

    public float GetHalfScreenH() {
        return halfScreenH;
    }

    public Vector2 GetPosition() {
        return position;
    }
    
    public Vector2 GetDisplayPosition() {
        return displayPosition;
    }

    public void UnsetFollowTarget() {
        followTarget = null;
    }

    public void SetFollowTarget(LevelObject target) {
        followTarget = target;
    }

    public LevelObject GetFollowTarget() {
        return followTarget;
    }

    public void SetFollowTargetOffset(Vector2 offset) {
        targetOffset = offset;
    }

    public Vector2 GetFollowTargetOffset() {
        return targetOffset;
    }

    /// <summary>
    /// With the default caps, targetY minus float.MaxValue is negative, so dy clamps to 0 and the
    /// target's y is pinned exactly at y.
    /// </summary>
    private void SetLockY(float y, float capYLock = float.MaxValue, float overCapMaxMove = float.MaxValue) {
        lockY = true;
        this.y = y;
        this.capYLock = capYLock;
        this.overCapMaxMove = overCapMaxMove;
    }

    public void UnsetLockY() {
        lockY = false;
    }

    public void AttachToLeftBound(Transform transform) {
        transform.SetParent(leftBound);
    }

    public void AttachToRightBound(Transform transform) {
        transform.SetParent(rightBound);
    }

    public void Attach(Transform transform) {
        transform.SetParent(this.transform);
    }

    /// <summary>
    /// Moves position one step toward targetPosition using the strategy chosen by lerpMode; the
    /// smoothing modes also take oldTargetPosition, the target from the previous Run.
    /// </summary>
    private void Follow(float dt, bool force = false) {

        if (!force) {
            if (lerpMode == 0) {
                if (!useSeparatedLerpVelocityComponent) {
                    position = GameUtility.SmoothLerpConstantVelocity(position, oldTargetPosition, targetPosition, dt, positionSmoothing);
                } else {
                    position.x = GameUtility.SmoothLerpConstantVelocity(position.x, oldTargetPosition.x, targetPosition.x, dt, positionSmoothing);
                    position.y = GameUtility.SmoothLerpConstantVelocity(position.y, oldTargetPosition.y, targetPosition.y, dt, positionSmoothing);
                }
            } else if (lerpMode == 1) {
                if (!useSeparatedLerpVelocityComponent) {
                    position = GameUtility.SmoothLerp(position, oldTargetPosition, targetPosition, dt, positionSmoothing);
                } else {
                    position.x = GameUtility.SmoothLerp(position.x, oldTargetPosition.x, targetPosition.x, dt, positionSmoothing);
                    position.y = GameUtility.SmoothLerp(position.y, oldTargetPosition.y, targetPosition.y, dt, positionSmoothing);
                }
            } else if (lerpMode == 2) {
                if (!useSeparatedLerpVelocityComponent) {
                    position = Vector2.MoveTowards(position, targetPosition, dt * lerpTowardSpeed);
                } else {
                    position.x = Mathf.MoveTowards(position.x, targetPosition.x, dt * lerpTowardSpeed);
                    position.y = Mathf.MoveTowards(position.y, targetPosition.y, dt * lerpTowardSpeed);
                }
            }
        } else {
            // Forced steps (the force argument or fixTarget) snap with no easing.
            position = targetPosition;
        }
    }

    /// <summary>
    /// Returns all position history to the Init placement so no smoothing runs from the old spot;
    /// it is skipped entirely while fixTarget is on.
    /// </summary>
    public void Reset() {
        if (!fixTarget) {
            position = startPosition;
            oldPosition = position;
            followPosition = position;
            targetPosition = position;
            oldTargetPosition = position;
            
            SetDisplayPosition(position);
        }
    }

    /// <summary>
    /// Vertical extents never shrink below the zoom-1 size because of Mathf.Max, while the
    /// horizontal extents below scale directly with displayZoom.
    /// </summary>
    public float GetTopBound() {
        return displayPosition.y + halfScreenH * Mathf.Max(displayZoom, 1.0f);
    }

    public float GetBottomBound() {
        return displayPosition.y - halfScreenH * Mathf.Max(displayZoom, 1.0f);
    }

    public float GetLeftBound() {
        return displayPosition.x - halfScreenW * displayZoom;
    }

    public float GetRightBound() {
        return displayPosition.x + halfScreenW * displayZoom;
    }

    /// <summary>
    /// Collapses every position field to one value, so both Follow and SyncPosition start from rest
    /// at the new spot instead of sliding there.
    /// </summary>
    private void SetPosition(Vector2 position) {
        this.position = position;
        oldPosition = position;
        followPosition = position;
        targetPosition = position;
        oldTargetPosition = position;
        
        SetDisplayPosition(position);
    }

    public void FixTarget(bool value) {
        fixTarget = value;
    }
		
    /// <summary>
    /// The orthographic size is half the view height, so zoom 1.2 with halfScreenH 11.25 gives
    /// 13.5. The anchors move with the zoom so that objects attached to them stay at the visible
    /// edges.
    /// </summary>
    private void UpdateCameraZoom(float zoom) {
        float orthoSize = halfScreenH * zoom;
        mainCamera.orthographicSize = orthoSize;
        mainCamera.transform.localPosition = Vector3.zero;

        Vector3 leftBoundLocalPosition = leftBound.localPosition;
        leftBoundLocalPosition.x = -halfScreenW * zoom;
        leftBound.localPosition = leftBoundLocalPosition;

        Vector3 rightBoundLocalPosition = rightBound.localPosition;
        rightBoundLocalPosition.x = halfScreenW * zoom;
        rightBound.localPosition = rightBoundLocalPosition;
    }

    public void SetTimeScale(float timeScale) {
        this.timeScale = timeScale;
    }

    /// <summary>
    /// One simulation step: updates the state, then zoom, then the target, then position. Rendering
    /// reads the result through SyncPosition.
    /// </summary>
    public void Run(float dt, bool force = false) {
        dt = dt * timeScale;
        timeStep = dt;

        // Gameplay-bound states last only as long as the Game condition they mirror.
        if (state == CameraState.Motobot || state == CameraState.Dash) {
            if (!Game.Instance.IsPlayerDashing()) {
                SetState(CameraState.Normal);
            }
        } else if (state == CameraState.Suprise || state == CameraState.SwipeDown) {
            cameraStateTimer += dt;
            if (cameraStateTimer >= cameraStateTime) {
                SetState(CameraState.Normal);
            }
        } else if (state == CameraState.MenuEnd) {
            // Uses the timer before it is incremented. Example: at timer 0.5 of 1.0 the offset is
            // (2, 0.4) and the target zoom is 0.675, easing from the 0.35 used by the menu.
            float normalizedCameraStateTimer = (cameraStateTimer / cameraStateTime);
            SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_OFFSET_X, CAMERA_PLAYER_OFFSET_Y) * normalizedCameraStateTimer);
            SetTargetZoom(Mathf.Lerp(0.35f, 1.0f, normalizedCameraStateTimer));
            cameraStateTimer += dt;
            if (cameraStateTimer >= cameraStateTime) {
                SetState(CameraState.Normal);
            }
        } else if (state == CameraState.AirStrike) {
            if (!Game.Instance.IsInAirStrike()) {
                SetState(CameraState.Normal);
            }
        }

        // oldZoom keeps the pre-step value, so SyncPosition can blend from it.
        oldZoom = zoom;
        zoom = GameUtility.SmoothLerp(zoom, targetZoom, dt, zoomSmoothing);
        // Snaps once the difference is tiny, so zoom settles on exactly targetZoom.
        if (Mathf.Abs(zoom - targetZoom) < 0.00001f) {
            zoom = targetZoom;
        }

        // Without a follow target, followPosition keeps its last value and the camera holds there.
        if (followTarget != null) {
            followPosition = followTarget.GetPosition();
        }

        // The previous position and target must be saved before they are overwritten, because both
        // Follow and SyncPosition blend from them.
        oldPosition = position;
        oldTargetPosition = targetPosition;
        targetPosition = followPosition;
        if (!fixTarget) {
            // The offset grows with zoom. Example: (4, 0.8) at zoom 1.2 becomes (4.8, 0.96).
            targetPosition += targetOffset * zoom;
        }
        if (lockY) {
            // Example with lock 5, cap 13.5 and max move 1.5: a target y of 10 gives 5, 14 gives
            // 5.5, and 20 gives 6.5.
            float dy = Mathf.Clamp(targetPosition.y - capYLock, 0, overCapMaxMove);
            targetPosition.y = y + dy;
        }
        // A random direction with linearly fading strength. Example: amount 1 over 0.5 s has
        // strength 0.5 at the halfway point.
        if (shakeCurTime > 0.0f) {
            float theta = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
            float amount = shakeCurTime / shakeTime * shakeAmount;
            targetPosition.x += amount * Mathf.Sin(theta);
            targetPosition.y += amount * Mathf.Cos(theta);
            shakeCurTime -= dt;
        } else {
            // Keeps a leftover negative time from carrying into the next Shake check.
            shakeCurTime = 0.0f;
        }

        Follow(dt, force || fixTarget);
    }

	/// <summary>
	/// Builds the rendered position and zoom for a point between the last two Runs, where ratio 0
	/// is the previous step and 1 is the current one. At ratio 1, modes 0 and 1 pass Follow's own
	/// arguments, since oldPosition was position when Follow ran.
	/// </summary>
	public void SyncPosition(float ratio = 1.0f) {
		Vector2 displayPosition;            
		if (lerpMode == 0) {
		    // The target is blended too, so the smoothing function sees an intermediate goal.
		    Vector2 lerpedTargetPosition = Vector2.Lerp(oldTargetPosition, targetPosition, ratio);
		    if (!useSeparatedLerpVelocityComponent) {
		        displayPosition = GameUtility.SmoothLerpConstantVelocity(
		            oldPosition, 
		            oldTargetPosition, 
		            lerpedTargetPosition, 
		            timeStep * ratio, 
		            positionSmoothing);
		    } else {
                displayPosition.x = GameUtility.SmoothLerpConstantVelocity(
                    oldPosition.x,
                    oldTargetPosition.x,
                    lerpedTargetPosition.x,
                    timeStep * ratio,
                    positionSmoothing);
            
                displayPosition.y = GameUtility.SmoothLerpConstantVelocity(
                    oldPosition.y,
                    oldTargetPosition.y,
                    lerpedTargetPosition.y,
                    timeStep * ratio,
                    positionSmoothing);		        
		    }
		} else if (lerpMode == 1) {
		    Vector2 lerpedTargetPosition = Vector2.Lerp(oldTargetPosition, targetPosition, ratio);
		    if (!useSeparatedLerpVelocityComponent) {
		        displayPosition = GameUtility.SmoothLerp(
		                oldPosition, 
		                oldTargetPosition, 
		                lerpedTargetPosition, 
		                timeStep * ratio, 
		                positionSmoothing);
		    } else {
                displayPosition.x = GameUtility.SmoothLerp(
                        oldPosition.x, 
                        oldTargetPosition.x,
                        lerpedTargetPosition.x,
                        timeStep * ratio, 
                        positionSmoothing);
            
                displayPosition.y = GameUtility.SmoothLerp(
                        oldPosition.y, 
                        oldTargetPosition.y,
                        lerpedTargetPosition.y,
                        timeStep * ratio, 
                        positionSmoothing);		        
		    }
		} else if (lerpMode == 2) {
			// MoveTowards is linear, so a plain blend between the two stored positions matches it.
			displayPosition = Vector2.Lerp (oldPosition, position, ratio);
		} else {
		    displayPosition = position;
		}
        SetDisplayPosition(displayPosition);
	
        // Recomputes the zoom from oldZoom with the same inputs Run used, scaled by ratio. The
        // camera and anchors are touched only when the value actually changes.
        float displayZoom = GameUtility.SmoothLerp(oldZoom, targetZoom, timeStep * ratio, zoomSmoothing);
        if (displayZoom != this.displayZoom) {
            SetDisplayZoom(displayZoom);
        }        
	}

    private void SetDisplayPosition(Vector2 pos) {
        displayPosition = pos;
        cachedTransform.localPosition = new Vector3(displayPosition.x, displayPosition.y, z);
        // Reports left, right, top and bottom at MAX_ZOOM, so Game always gets the widest area the
        // camera could show, whatever the current zoom.
        Game.Instance.UpdateBound(
            displayPosition.x - halfScreenW * MAX_ZOOM, 
            displayPosition.x + halfScreenW * MAX_ZOOM,
            displayPosition.y + halfScreenH * MAX_ZOOM, 
            displayPosition.y - halfScreenH * MAX_ZOOM
        );
    }

    private void SetDisplayZoom(float zoom) {
        displayZoom = zoom;
        UpdateCameraZoom(zoom);
    }

    public void SetTargetZoom(float zoom) {
        // Only the upper end is clamped: 1.5 becomes 1.2, while values below 1 such as 0.35 pass
        // through unchanged.
        targetZoom = Mathf.Min(zoom, MAX_ZOOM);
    }

    public float GetZoom() {
        return zoom;
    }

    /// <summary>
    /// Applies the preset for newState and then records it as the current state. Suprise and
    /// SwipeDown are refused from other states, and unknown states are ignored; in both cases state
    /// is left as it was. extra is used only by SwipeDown.
    /// </summary>
    public void SetState(CameraState newState, float extra = 1.0f) {
        switch(newState) {
        case CameraState.Menu:
            // Jumps straight to the player start at the menu height, so the camera does not glide
            // in from its old position.
            Vector2 playerStartPosition = Game.Instance.GetPlayerStartPosition();
            playerStartPosition.y = CAMERA_MENU_LOCK_Y;
            SetPosition(playerStartPosition);
            SetLockY(CAMERA_MENU_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
            SetFollowTargetOffset(Vector2.zero);
            SetTargetZoom(0.35f);
            break;
        case CameraState.MenuEnd:
            SetLockY(CAMERA_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
            SetFollowTargetOffset(Vector2.zero);
            SetTargetZoom(0.35f);
            cameraStateTimer = 0.0f;
            cameraStateTime = CAMERA_MENU_END_TIME;
            break;
        case CameraState.Dash:
            SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_DASH_OFFSET_X, CAMERA_PLAYER_OFFSET_Y));
            SetLockY(CAMERA_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);            
            SetTargetZoom(MAX_ZOOM);
            break;
        case CameraState.Motobot:
            SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_MOTOBOT_OFFSET_X, CAMERA_PLAYER_OFFSET_Y));
            SetLockY(CAMERA_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
            SetTargetZoom(1.0f);
            break;
        case CameraState.AirStrike:
            SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_AIRSTRIKE_OFFSET_X, CAMERA_PLAYER_OFFSET_Y));
            SetLockY(CAMERA_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
            SetTargetZoom(MAX_ZOOM);
            break;
        case CameraState.Normal:
            SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_OFFSET_X, CAMERA_PLAYER_OFFSET_Y));
            SetLockY(CAMERA_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
            SetTargetZoom(1.0f);
            break;
        case CameraState.Suprise:
            // Suprise may start or restart only from Normal, so it cannot override dash, air
            // strike or menu framing.
            if (state == CameraState.Normal || state == CameraState.Suprise) {
                SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_OFFSET_X, CAMERA_PLAYER_OFFSET_Y));
                SetLockY(CAMERA_LOCK_Y, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
                SetTargetZoom(0.7f);
                cameraStateTimer = 0.0f;
                cameraStateTime = CAMERA_SUPRISE_TIME;
            } else {
                return;
            }
            break;  
        case CameraState.SwipeDown:
            if (state == CameraState.Suprise || state == CameraState.Normal || state == CameraState.SwipeDown) {
                SetFollowTargetOffset(new Vector2(CAMERA_PLAYER_OFFSET_X, CAMERA_PLAYER_OFFSET_Y));
                // extra lowers the locked height. Example: extra 1 locks at 4 instead of 5 for 0.2
                // s.
                SetLockY(CAMERA_LOCK_Y - extra, CAMERA_CAP_LOCK_Y, CAMERA_OVER_CAP_MAX_MOVE);
                SetTargetZoom(1.0f);
                cameraStateTimer = 0.0f;
                cameraStateTime = CAMERA_SWIPEDOWN_TIME;
            } else {
                return;
            }
            break;
        default: 
            return;
        }
        // Reached only by accepted transitions; the return statements above skip it.
        state = newState;
    }

    public RenderTexture GetScreenShot() {
        // The capture is taken at half the screen resolution in each dimension.
        int w = Screen.width / 2;
        int h = Screen.height / 2;

        // The temporary texture stays allocated and is handed back to the caller.
        RenderTexture renderTexture = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
        mainCamera.targetTexture = renderTexture;
        mainCamera.Render();
        RenderTexture.active = renderTexture;
        
        Texture2D snapShot = new Texture2D(w, h, TextureFormat.RGB24, false);
        snapShot.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        snapShot.Apply();
        Destroy(snapShot);

        RenderTexture.active = null;
        // Clears the target texture so the camera renders to the screen again.
        mainCamera.targetTexture = null;

        return renderTexture;
    }
}
