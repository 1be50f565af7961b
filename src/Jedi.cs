/*
 * Implements a player character that throws an orb which flies out ahead and comes back. When a
 * ray from the hand hits something in attackMask, UpdateAttackControl starts the Throw attack, and
 * the animation's Throw event detaches the orb and enables its sensor body. PostRun moves that
 * body along a sine path out and back over ballMoveTime, and SyncPosition interpolates the orb's
 * drawn position. When the time is up, the orb returns under ballNode and the body is disabled.
 * Dash type 0 swaps the collider for a larger circular sensor and shows a dash effect until
 * EndDash.
 */
using System;
using System.Collections.Generic;
using RALNELIO;
using UnityEngine;

public class Jedi : Player {
  /// <summary>
  /// Hand point relative to the player; x is mirrored by direction. Throws are aimed from here, and
  /// the orb returns here.
  /// </summary>
  private Vector2 handDetectOffset = new Vector2(-0.6f, 1);
  private Transform ballNode;
  private RALNELIO.Body ballBody;
  private float ballRadius = 0.4f;

  /// <summary>
  /// These starting values are replaced from object properties in InitObjectDef.
  /// </summary>
  private float maxBallDistance = 6;
  private float minBallDistance = 2;
  private float maxThrowTime = 0.8f;

  /// <summary>
  /// True while the orb is held; false in flight and during dash type 0, and throwing is blocked
  /// while false.
  /// </summary>
  private bool hasBall;
  private float ballDistance;
  private float ballMoveTime;
  private float ballMoveTimer;
  private Vector2 ballStartPos;
  /// <summary>
  /// Current and previous orb positions; SyncPosition interpolates between them for drawing.
  /// </summary>
  private Vector2 ballCurrentPos;

  private Vector2 ballOldPos;
  private GameObject jediOrb;

  /// <summary>
  /// Added to every computed throw distance.
  /// </summary>
  private float throwDistanceOffset = 2;

  private GameObject specialSkillGameObject;

  private Shape originalBodyShape;
  private Shape dashBodyShape;

  public Jedi() {
  }

  public override void Reset() {
    base.Reset();

    hasBall = true;
    ballNode = null;
    ballBody = null;
    jediOrb = null;
    specialSkillGameObject = null;
    originalBodyShape = null;
    dashBodyShape = null;
  }

  protected override void PopulateAttackClipInfos(ref List<AnimatorLayerController.ClipInfo> clipInfos, Dictionary<string, AnimationClipExtraInfo> clipExtraInfoMapping) {
    base.PopulateAttackClipInfos(ref clipInfos, clipExtraInfoMapping);

    AddClipInfo(ref clipInfos, clipExtraInfoMapping, "Throw");
  }

  protected override void SetGameObject(GameObject gameObject) {
    base.SetGameObject(gameObject);

    ballNode = GameUtility.RecursiveFindChild(transform, "BallNode");
    jediOrb = ballNode.Find("Orb").gameObject;
  }

  protected override void InitObjectDef(ObjectDef objectDef) {
    base.InitObjectDef(objectDef);

    maxBallDistance = GetObjectPropertyAsFloat("MaxBallDistance");
    minBallDistance = GetObjectPropertyAsFloat("MinBallDistance");
    maxThrowTime = GetObjectPropertyAsFloat("MaxThrowTime");
  }

  protected override void PostInit() {
    base.PostInit();

    // The orb's body is a circle of radius ballRadius, a gravity-free sensor kept disabled until
    // Throw.
    Shape bodyShape = Game.Instance.GetShape();
    bodyShape.SetupCircle(Vector2.zero, ballRadius);
    ballBody = Game.Instance.GetBody();
    ballBody.Setup();
    ballBody.AddShape(bodyShape);
    ballBody.Init(position);
    ballBody.SetCategory(CategoryBits.WEAPON);
    ballBody.SetMask(52);
    ballBody.SetStatic(false);
    ballBody.SetGravityScale(0);
    ballBody.SetSensor(true);
    ballBody.SetEnabled(false);
    ballBody.SetCollisionNotifyCallback(BallCollisionCheck);
    Game.Instance.AddBody(ballBody);

    // Captured before the dash shape is added, so it refers to the player's own first shape.
    originalBodyShape = body.GetShape(0);
    dashBodyShape = Game.Instance.GetShape();
    // Dash shape is a radius-3 circle at the centre offset, enabled only during dash type 0.
    dashBodyShape.SetupCircle(centerOffset, 3);
    dashBodyShape.SetEnabled(false);
    body.AddShape(dashBodyShape);
  }

  public override void Unspawn() {
    // Throw detaches the orb, so it is put back under ballNode before the rest of the teardown;
    // then the ball body is removed and the dash effect destroyed.
    if (jediOrb != null && jediOrb.transform.parent != ballNode)
      jediOrb.transform.SetParent(ballNode);
    base.Unspawn();

    if (ballBody != null) {
      Game.Instance.RemoveBody(ballBody);
      ballBody = null;
    }

    if (specialSkillGameObject != null) {
      ObjectSpawner.Instance.DestroyGameObject(specialSkillGameObject);
      specialSkillGameObject = null;
    }
  }

  protected override bool ProcessAnimationEvent(string name, string parameter) {
    // Base events are handled first; only an unhandled "Throw" event launches the orb.
    if (base.ProcessAnimationEvent(name, parameter)) {
      return true;
    }

    if (name.Equals("Throw")) {
      Throw();
      return true;
    }

    return false;
  }

  void Throw() {
    PlaySFX(soundPack.shoot, SoundDefine.GroupName.PlayerShooting);

    ballMoveTimer = 0;
    // Start position is the hand node's world offset from the transform, added to the physics
    // position; setting the old position equal to it keeps the first interpolated frame from
    // jumping.
    ballStartPos = ballNode.position - transform.position;
    ballStartPos += position;
    ballCurrentPos = ballStartPos;
    ballOldPos = ballCurrentPos;

    hasBall = false;
    ballBody.SetEnabled(true);
    // Unparented, the orb's local position equals its world position, which SyncPosition then sets
    // directly.
    jediOrb.transform.SetParent(null);
  }

  /// <summary>
  /// No throw during a transition, an attack that can't be cancelled, a fast fall or while the orb
  /// is out. ShouldThrow fills ballDistance and ballMoveTime for PostRun.
  /// </summary>
  protected override void UpdateAttackControl(float dt)  {
    if (attackActionController.IsInTransition()) {
      return;
    }

    if (attackActionController.GetCurrentClipId() > 0 && !canCancelAttack) {
      return;
    }

    if (isFastFalling) {
      return;
    }

    if (!hasBall) {
      return;
    }

    if (ShouldThrow(out ballDistance, out ballMoveTime)) {
      SetAttackName("Throw", true);
    }
  }

  public override void PostRun(float dt) {
    base.PostRun(dt);

    if (!hasBall) {

      // Flight runs until ballMoveTimer reaches ballMoveTime, then the orb is parented back with
      // zero offset and unit scale and its body disabled.
      ballMoveTimer += dt;
      if (ballMoveTimer >= ballMoveTime) {
        jediOrb.transform.SetParent(ballNode);
        jediOrb.transform.localPosition = Vector3.zero;
        jediOrb.transform.localScale = Vector3.one;
        ballBody.SetEnabled(false);
        hasBall = true;
      } else {
        float ratio = ballMoveTimer / ballMoveTime;
        // The outward offset is distance * sin(ratio * PI): 0 at both ends and the full distance
        // at ratio 0.5. It is measured from the current hand point, so the orb returns to the
        // moving player.
        float ox = ballDistance * Mathf.Sin((ratio) * Mathf.PI);
        Vector2 localHandOffset = handDetectOffset;
        localHandOffset.x *= direction;
        Vector2 localHandPos = localHandOffset + position;
        ballOldPos = ballCurrentPos;
        // Smoothstep eases y from the throw height to the hand height; at ratio 0.5 it is halfway.
        float smoothstepRatio = ratio* ratio * (3 - 2 * ratio);
        ballCurrentPos = new Vector2(localHandPos.x + (ox) * direction, Mathf.Lerp(ballStartPos.y, localHandPos.y, smoothstepRatio));
        ballBody.SetPosition(ballCurrentPos);
        // X velocity is the derivative of the sine path, and y velocity is the frame-to-frame
        // change, so the body's velocity matches how it is moved.
        ballBody.SetVelocityX(Mathf.Cos(ratio * Mathf.PI) * direction * ballDistance * Mathf.PI / ballMoveTime);
        ballBody.SetVelocityY((ballCurrentPos.y - ballOldPos.y) / dt);
      }
    }
  }

  /// <summary>
  /// No throw while dashing. The ray from the hand along the facing direction is maxBallDistance
  /// long, plus half the horizontal velocity times maxThrowTime. Distance is max(maxBallDistance *
  /// fraction, minBallDistance) + throwDistanceOffset. Example: 6, 2, fraction 0.5 and offset 2
  /// give 5, and time 0.8 * 5 / 6 is about 0.67; fraction 0.1 gives 4.
  /// </summary>
  bool ShouldThrow(out float distance, out float time) {
    if (state == State.DASH) {
      distance = 0;
      time = 0;
      return false;
    }

    RayCastInfo rci = new RayCastInfo();
    rci.fraction = 1;
    Vector2 rayCastStart = position + new Vector2(handDetectOffset.x * direction, handDetectOffset.y);
    float offsetDistance = body.GetVelocity().x * maxThrowTime / 2;
    float rayCastDistance = offsetDistance + maxBallDistance;
    Vector2 rayCastEnd = rayCastStart + new Vector2(rayCastDistance * direction, 0);
    bool findBall = Game.Instance.RayCast(rayCastStart, rayCastEnd, attackMask, ref rci);
    if (findBall) {
      distance = Mathf.Max(maxBallDistance * rci.fraction, minBallDistance) + throwDistanceOffset;
      time = maxThrowTime * distance / maxBallDistance;

      return true;
    }

    distance = 0;
    time = 0;
    return false;
  }

  public override void SyncPosition(float ratio = 1) {
    base.SyncPosition(ratio);

    if (!hasBall) {
      // Only interpolated while the orb is in flight; otherwise it follows ballNode.
      jediOrb.transform.localPosition = Vector2.Lerp(ballOldPos, ballCurrentPos, ratio);
    }
  }

  void BallCollisionCheck(RALNELIO.CollisionInfo info) {
    // Only the first frame of a contact counts, so one pass deals damage once per target.
    if (info.existingTime > 0) {
      return;
    }

    int category = info.other.GetCategory();
    // Categories sharing a bit with the tested mask are treated as level objects, with an obstacle
    // sound and GetHit; the ENEMY category gets GetHit without a sound.
    if ((category & 48) != 0) {
      SoundMgr.Instance.PlaySFX(soundPack.impactWeaponHitObstacle, SoundDefine.GroupName.WeaponHitObstacle, false, false);
      LevelObject levelObject = info.other.GetUserData() as LevelObject;
      levelObject.GetHit(GetFinalDamage(attackDamage), info);
    } else if (category == CategoryBits.ENEMY) {
      Character character = info.other.GetUserData() as Character;
      if (character != null) {
        character.GetHit(GetFinalDamage(attackDamage), info);
      }
    }
  }

  public override void StartDash(float time, int type) {
    base.StartDash(time, type);

    // Dash type 0 blocks throwing, swaps the player's shape for the larger sensor circle and shows
    // the effect object. That object is spawned once and reused on later dashes.
    if (dashType == 0) {
      hasBall = false;
      if (specialSkillGameObject == null) {
        specialSkillGameObject = ObjectSpawner.Instance.SpawnGameObject("Jedi_Dash_Orb", transform);
        specialSkillGameObject.name = "Jedi_Transform";
        // Restarts the grow animation from time 0 on the default layer.
        specialSkillGameObject.gameObject.GetComponent<Animator>().Play("JediOrbGrow", -1, 0);
        specialSkillGameObject.SetActive(false);
        specialSkillGameObject.transform.localPosition = centerOffset;
      }

      originalBodyShape.SetEnabled(false);
      dashBodyShape.SetEnabled(true);
      body.SetSensor(true);
      specialSkillGameObject.SetActive(true);
    }
  }

  protected override void EndDash() {
    base.EndDash();

    if (dashType == 0) {
      // The orb counts as held again only if it is parented under ballNode.
      hasBall = jediOrb.transform.parent == ballNode;
      originalBodyShape.SetEnabled(true);
      dashBodyShape.SetEnabled(false);
      body.SetSensor(false);
      specialSkillGameObject.SetActive(false);
    }
  }
}
