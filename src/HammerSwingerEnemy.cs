/*
 * Implements an enemy that stands on the ground facing the player. When the player is level with
 * it and within reach, it plays a swing animation, and during the swing a separate sensor body
 * follows a tracked hammer transform and kills a non-invincible player it touches. UpdateState
 * drives an IDLE/ATTACK/FALL state machine, and SetState turns the hammer sensor and invincibility
 * on when entering ATTACK and off when leaving it. SetGameObject must run before PostInit, because
 * PostInit builds the hammer body at the tracked hit object's position. Unspawn removes that body
 * from the game, and PostUpdate keeps the chain line's second point on the hit object.
 */
using UnityEngine;

public class HammerSwingerEnemy : Character {
  enum State {
    IDLE,
    ATTACK,
    FALL
  }

  private State state;
  private Transform displayNode;
  /// <summary>
  /// Cooldown in seconds before another swing may start; it is set to swingWaitTime when a swing
  /// begins and counts down only while grounded in IDLE.
  /// </summary>
  private float timer;

  private Animator animator;

  private float swingWaitTime;
  private float swingMaxDistance;

  private float swingMaxDistanceTime;
  private float hammerRadius;
  /// <summary>
  /// Compared against the animator's shortNameHash to detect when the swing state has played
  /// through.
  /// </summary>
  private int swingAnimStateHash;

  /// <summary>
  /// Its isEnabled flag decides each ATTACK frame whether the hammer sensor is active, and its
  /// hitObject transform gives the hammer's location.
  /// </summary>
  private HitObjectTrackerMonoBehaviour hitObjectTracker;
  private Transform hitObject;
  /// <summary>
  /// Hammer position in physics coordinates: the hit object's world offset from the enemy
  /// transform, added to the enemy's physics position.
  /// </summary>
  private Vector2 hitObjectPosition;
  private RALNELIO.Body hammerBody;

  private LineRenderer chainRenderer;

  /// <summary>
  /// True only while in ATTACK, so GetHit ignores hits during a swing.
  /// </summary>
  private bool isInvincible;

  public HammerSwingerEnemy() {
    swingAnimStateHash = Animator.StringToHash("Swing");
  }

  /// <summary>
  /// Returns to IDLE with no cooldown and drops all scene references; SetGameObject and PostInit
  /// must fill them again before UpdateState runs.
  /// </summary>
  public override void Reset() {
    base.Reset();

    state = State.IDLE;
    timer = 0;
    isInvincible = false;
    displayNode = null;
    animator = null;
    hitObjectTracker = null;
    hitObject = null;
    hammerBody = null;
    chainRenderer = null;
  }

  protected override void SetGameObject(GameObject gameObject) {
    base.SetGameObject(gameObject);

    animator = gameObject.GetComponent<Animator>();
    displayNode = transform.Find("Display");
    chainRenderer = displayNode.Find("Chain").GetComponent<LineRenderer>();

    hitObjectTracker = gameObject.GetComponent<HitObjectTrackerMonoBehaviour>();
    hitObject = hitObjectTracker.hitObject;
  }

  /// <summary>
  /// Flips the sign of the display's x scale only when it differs from the direction's sign,
  /// keeping its magnitude; Mathf.Sign(0) is 1, so a direction of 0 counts as facing right.
  /// </summary>
  public override void SetDirection(int direction) {
    base.SetDirection(direction);

    Vector3 displayScale = displayNode.localScale;
    if (Mathf.Sign(direction) != Mathf.Sign(displayScale.x)) {
      displayScale.x = -displayScale.x;
    }

    displayNode.localScale = displayScale;
  }

  protected override void SetupBody() {
    base.SetupBody();

    body.SetCategory(CategoryBits.ENEMY);
    body.SetStatic(false);
    body.SetMass(1f);
    body.SetMask(179);
  }

  protected override void InitObjectDef(ObjectDef objectDef) {
    base.InitObjectDef(objectDef);

    HammerSwingerEnemyDef hammerSwingerEnemyDef = objectDef as HammerSwingerEnemyDef;
    swingWaitTime = hammerSwingerEnemyDef.swingWaitTime;
    swingMaxDistance = hammerSwingerEnemyDef.swingMaxDistance;
    swingMaxDistanceTime = hammerSwingerEnemyDef.swingMaxDistanceTime;
    hammerRadius = hammerSwingerEnemyDef.hammerRadius;
  }

  protected override void PostInit() {
    // Example: hit object 1.5 right and 0.5 above the transform, with physics position (10, 2),
    // gives (11.5, 2.5).
    hitObjectPosition = hitObject.position - transform.position;
    hitObjectPosition += position;

    chainRenderer.SetPosition(1, hitObject.localPosition);

    hammerBody = Game.Instance.GetBody();
    hammerBody.Setup();
    RALNELIO.Shape hitObjectShape = Game.Instance.GetShape();
    // Box spans from -hammerRadius to +hammerRadius on both axes, a square of side 2 *
    // hammerRadius centred on the hammer body's origin.
    hitObjectShape.SetupBox(-Vector2.one * hammerRadius, Vector2.one * hammerRadius, 0);
    hammerBody.AddShape(hitObjectShape);
    hammerBody.Init(hitObjectPosition);
    hammerBody.SetCategory(256);
    // Starts disabled; it is only switched on during ATTACK, and only while the tracker's flag is
    // set.
    hammerBody.SetEnabled(false);
    hammerBody.SetSensor(true);
    hammerBody.SetMask(CategoryBits.PLAYER
                       | CategoryBits.WEAPON);
    hammerBody.SetCollisionNotifyCallback(HammerCollisionCheck);
    Game.Instance.AddBody(hammerBody);
  }

  void SetState(State newState) {
    // Setting the current state again does nothing, so the Swing trigger fires once per attack.
    if (newState == state) {
      return;
    }

    // Leaving ATTACK always disables the hammer, even if the tracker's flag is still on.
    if (state == State.ATTACK) {
      hammerBody.SetEnabled(false);
      isInvincible = false;
    }

    state = newState;

    if (state == State.ATTACK) {
      animator.SetTrigger("Swing");
      isInvincible = true;
    }
  }

  /// <summary>
  /// Attacks only while the player is playing and within EPSILON of the enemy's height. With the
  /// player on the left (dx &gt; 0), the reach is swingMaxDistance plus playerSpeed *
  /// swingMaxDistanceTime, so distance 2, speed 5 and time 0.4 give a reach of 4, and dx 3.5
  /// attacks. With the player at or right of the enemy, the reach is swingMaxDistance alone.
  /// </summary>
  bool ShouldAttack(Vector2 playerPosition) {
    if (!Game.Instance.IsPlayerPlaying()) {
      return false;
    }

    if (Mathf.Abs(playerPosition.y - position.y) < RALNELIO.Constants.EPSILON) {
      float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
      float dx = position.x - playerPosition.x;
      if (dx > 0) {
        dx -= swingMaxDistance + playerSpeed * swingMaxDistanceTime;
        if (dx <= 0) {
          return true;
        }
      } else {
        if (-dx <= swingMaxDistance) {
          return true;
        }
      }
    }

    return false;
  }

  /// <summary>
  /// The damage amount is ignored: outside a swing, any hit kills the enemy and returns true, and
  /// during a swing it returns false.
  /// </summary>
  public override bool GetHit(int damage, RALNELIO.CollisionInfo info) {
    if (isInvincible) {
      return false;
    }

    Die();

    return true;
  }

  protected override void UpdateState(float dt) {
    Vector2 playerPosition = Game.Instance.GetPlayerPosition();

    if (state == State.IDLE) {
      // Turns to face the player on every IDLE frame.
      if (playerPosition.x < position.x) {
        SetDirection(-1);
      } else {
        SetDirection(1);
      }
      if (groundContact == true) {
        // The cooldown only runs while grounded; FALL returns to IDLE without touching the timer.
        if (timer > 0) {
          timer -= dt;
        }
        if (timer <= 0 && ShouldAttack(playerPosition)) {
          timer = swingWaitTime;
          SetState(State.ATTACK);
        }
      } else {
        SetState(State.FALL);
      }
    } else if (state == State.ATTACK) {
      // The hammer sensor follows the tracker flag every frame, so the animation decides when the
      // hammer is dangerous.
      hammerBody.SetEnabled(hitObjectTracker.isEnabled);
      if (hammerBody.IsEnabled()) {
        Vector2 localHitObjectPosition = hitObject.position - transform.position;
        localHitObjectPosition += position;
        // The body is moved only when the tracked position actually changed.
        if (localHitObjectPosition != hitObjectPosition) {
          hitObjectPosition = localHitObjectPosition;
          hammerBody.SetPosition(hitObjectPosition);
        }
      }
      AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
      // normalizedTime >= 1 means the Swing state has played once through; the enemy then goes
      // back to IDLE, or to FALL if it has left the ground.
      if (animatorStateInfo.shortNameHash == swingAnimStateHash && animatorStateInfo.normalizedTime >= 1) {
        animator.SetTrigger("Idle");
        if (groundContact) {
          SetState(State.IDLE);
        } else {
          SetState(State.FALL);
        }
      }
    } else if (state == State.FALL) {
      if (groundContact) {
        SetState(State.IDLE);
      }
    }
  }

  public override void PostUpdate() {
    base.PostUpdate();

    // Keeps the chain's second point on the hammer as it moves.
    chainRenderer.SetPosition(1, hitObject.localPosition);
  }

  public override void Unspawn() {
    base.Unspawn();

    // The null check and the reset to null make a second Unspawn skip the removal.
    if (hammerBody != null) {
      Game.Instance.RemoveBody(hammerBody);
      hammerBody = null;
    }
  }

  /// <summary>
  /// Touching the enemy's body always matters. An invincible player kills it and turns angry;
  /// otherwise a living player dies, even mid-swing.
  /// </summary>
  protected override void CollisionCheck(RALNELIO.CollisionInfo info) {
    base.CollisionCheck(info);

    if (info.other.GetCategory() == CategoryBits.PLAYER) {
      Player player = info.other.GetUserData() as Player;
      if (player != null) {
        if (player.IsInvincible()) {
          player.SetAngry();
          Die();
        } else if (player.IsAlive()) {
          Game.Instance.KillPlayer();
        }
      }
    }
  }

  /// <summary>
  /// The hammer never harms the enemy; it kills only a player who is alive and not invincible, and
  /// an invincible player passes through unaffected.
  /// </summary>
  private void HammerCollisionCheck(RALNELIO.CollisionInfo info) {
    if (info.other.GetCategory() == CategoryBits.PLAYER) {
      Player player = info.other.GetUserData() as Player;
      if (player != null && !player.IsInvincible() && player.IsAlive()) {
        Game.Instance.KillPlayer();
      }
    }
  }
}
