/*
 * Implements an enemy that waits on the ground and turns alert once when the player comes within
 * alertRange. It starts hopping once ShouldChasePlayer predicts a meeting within meetTime. Each
 * hop sets a horizontal velocity of -jumpHorizontalSpeed and a vertical speed reaching jumpHeight,
 * then waits jumpDelayTime on the ground, for at most maxJumpNum hops. GetHit lowers hp, and any
 * player contact kills it. Die plays a sound, reports the kill and, when effects are enabled,
 * spawns blood pointing along the stored hit normal.
 */
using UnityEngine;

public class HopperEnemy : Character {
  enum State {
    IDLE,
    JUMP,
    FALL,
    ALERT
  }

  private State state;

  Transform displayNode;

  private Animator animator;

  // configurable
  // the enemy will chase the player when he's <= meetTime away
  private float meetTime;
  // when he jumps, he will jump jumpHorizontalSpeed helps him to meet the player
  private float jumpHorizontalSpeed;
  // the maximum height
  private float jumpHeight;

  // helps him not to jump so fast
  private float jumpDelayTime;
  // this is configurable because sometimes he may forget to jump and stay in the level forever, sometimes he is not that stubborn
  private int maxJumpNum;

  private int hp;

  // dist < alertRange: set to alert state
  private float alertRange;

  // he will not set to alert state any more
  private bool isAlert;

  private SoundDefine.ENEMY dieSFX;

  /// Internal

  // helps him not to jump so fast, so that we can see him
  private float timer;
  private int jumpNum;

  /// <summary>
  /// Set once the chase begins and never cleared until Reset; from then on the hop timer runs.
  /// </summary>
  private bool hasStartedJump;

  /// <summary>
  /// Set from the collision before Die is called, so the blood faces away from the hit.
  /// </summary>
  Vector2 hitNormal;

  public HopperEnemy() {
  }

  /// <summary>
  /// Clears the Jump and Alert bools and fires Reset on the Display animator of the given object,
  /// independent of any instance.
  /// </summary>
  public static void ResetPool(GameObject obj) {
    Transform root = obj.transform.Find("Display");
    Animator animator = root.GetComponent<Animator>();
    animator.SetBool("Jump", false);
    animator.SetBool("Alert", false);
    animator.SetTrigger("Reset");
  }

  public override void Reset() {
    base.Reset();
    state = State.IDLE;
    hasStartedJump = false;
    jumpNum = 0;
    // The alert radius is fixed here on every Reset rather than read from the definition.
    alertRange = 12;
    isAlert = false;
    displayNode = null;
    animator = null;
  }

  protected override void SetGameObject(GameObject gameObject) {
    base.SetGameObject(gameObject);
    displayNode = transform.Find("Display");
    animator = displayNode.GetComponent<Animator>();
  }

  protected override void SetupBody() {
    base.SetupBody();

    body.SetCategory(CategoryBits.ENEMY);
    body.SetStatic(false);
    body.SetMass(1f);
    body.SetMask(179);
  }

  protected override void PostInit() {
    base.PostInit();
    SetDirection(-1);
  }

  protected override void InitObjectDef(ObjectDef objectDef) {
    base.InitObjectDef(objectDef);

    HopperEnemyDef hopperEnemyDef = objectDef as HopperEnemyDef;
    meetTime = hopperEnemyDef.meetTime;
    jumpHeight = hopperEnemyDef.jumpHeight;
    jumpDelayTime = hopperEnemyDef.jumpDelayTime;
    jumpHorizontalSpeed = hopperEnemyDef.jumpHorizontalSpeed;
    maxJumpNum = hopperEnemyDef.maxJumpNum;
    hp = hopperEnemyDef.hp;
    dieSFX = hopperEnemyDef.dieSFX;
  }

  public override void SetDirection(int direction) {
    base.SetDirection(direction);

    Vector3 displayScale = displayNode.localScale;
    if (Mathf.Sign(direction) != Mathf.Sign(displayScale.x)) {
      displayScale.x = -displayScale.x;
    }

    displayNode.localScale = displayScale;
  }

  public override void InitSectionProperties(string[] properties) {
    if (properties == null || properties.Length < 1) {
      return;
    }

    float meetTimeOffsetTime = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);

    meetTime += meetTimeOffsetTime;
  }

  /// <summary>
  /// The extra effects run only when base.Die reports success.
  /// </summary>
  public override bool Die() {
    if (!base.Die()) {
      return false;
    }

    SoundMgr.Instance.PlaySFX_Enemy(dieSFX, false, false);

    Game.Instance.NotifyEnemyKill(position, name);

    if (GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.GAME_EFFECT_LEVEL) > 0) {
      GameObject bloodObj = ObjectSpawner.Instance.SpawnGameObject("AlienDeathBlood", null);
      // Blood sits half a unit from the body centre along the negated hit normal, rotated so its
      // up axis points that way.
      Vector2 up = -hitNormal;
      bloodObj.transform.localPosition = position + GetCenterOffset() + up * 0.5f;
      bloodObj.transform.localRotation = Quaternion.FromToRotation(Vector2.up, up);
    }
    return true;
  }

  void SetState(State newState) {
    if (newState == state) {
      return;
    }

    state = newState;

    if (state == State.ALERT) {
      animator.SetTrigger("Alert");
    }
  }

  /// <summary>
  /// Chases only a player on its left. The time to meet is the gap divided by the player's speed
  /// plus the hop speed, with a negative hop speed counted as 0. Example: gap 15, player speed 5
  /// and hop speed 2.5 give 2 seconds, so it chases when meetTime is over 2.
  /// </summary>
  bool ShouldChasePlayer() {
    if (!Game.Instance.IsPlayerPlaying()) {
      return false;
    }

    Vector2 playerPosition = Game.Instance.GetPlayerPosition();
    float enemyPosX = position.x;
    float playerPosX = playerPosition.x;
    if (enemyPosX > playerPosX) {
      float dx = enemyPosX - playerPosX;
      float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
      float dt = dx / (playerSpeed + (jumpHorizontalSpeed < 0 ? 0 : jumpHorizontalSpeed));
      if (dt < meetTime) {
        return true;
      }
    }

    return false;
  }

  bool IsPlayerInCircle(float radius) {
    Vector2 playerPosition = Game.Instance.GetPlayerPosition();
    Vector2 ourPosition = position;
    // Squared distances avoid a square root; a player exactly on the radius is outside.
    if (Vector2.SqrMagnitude(playerPosition - ourPosition) < radius * radius) {
      return true;
    }

    return false;
  }

  protected override void UpdateState(float dt) {
    // The hop delay only counts down while grounded after the chase has started, so time in the
    // air does not shorten it.
    if (groundContact == true && hasStartedJump == true && timer > 0) {
      timer -= dt;
    }

    if (state == State.IDLE || state == State.ALERT) {
      if (groundContact == true) {
        // The chase check comes first, and the alert is only tried when the chase did not start;
        // isAlert makes it one-shot.
        if (!hasStartedJump && ShouldChasePlayer()) {
          SetDirection(1);
          hasStartedJump = true;
        } else if (!isAlert && IsPlayerInCircle(alertRange)) {
          isAlert = true;
          SetState(State.ALERT);
        }

        if (hasStartedJump && timer <= 0) {
          // jumpNum keeps counting past the limit, so once it exceeds maxJumpNum the enemy stays
          // grounded in IDLE or ALERT for good.
          jumpNum++;
          if (jumpNum <= maxJumpNum) {
            body.SetVelocityX(-jumpHorizontalSpeed);
            body.SetVelocityY(Game.Instance.GetJumpSpeed(body, jumpHeight));

            // Clearing any pending Jump trigger before setting it keeps one trigger per hop.
            animator.ResetTrigger("Jump");
            animator.SetTrigger("Jump");
            SetState(State.JUMP);
            timer = jumpDelayTime;
          }
        }
      } else {
        SetState(State.FALL);
      }
    } else if (state == State.JUMP) {
      // The hop ends at the apex or on the way down, going to IDLE if grounded and to FALL
      // otherwise.
      if (body.GetVelocity().y <= 0) {
        if (groundContact == true) {
          SetState(State.IDLE);
        } else {
          SetState(State.FALL);
        }
      }
    } else if (state == State.FALL) {
      if (groundContact == true) {
        SetState(State.IDLE);
      }
    }
  }

  /// <summary>
  /// Ignored once marked for unspawn. Damage comes off hp, and the call returns true only on the
  /// killing blow or when hp was already 0 or less. Example: hp 3 and damage 2 leave 1 and return
  /// false; the next hit reaches -1, dies and returns true.
  /// </summary>
  public override bool GetHit(int damage, RALNELIO.CollisionInfo info) {
    if (needUnspawn) {
      return false;
    }

    if (hp > 0) {
      hp -= damage;
      if (hp <= 0) {
        hitNormal = info.normal;
        Die();
      } else {
        return false;
      }
    }

    return true;
  }

  /// <summary>
  /// Any contact with a player kills the hopper, invincible or not; an invincible player also turns
  /// angry, and the player is never harmed here.
  /// </summary>
  protected override void CollisionCheck(RALNELIO.CollisionInfo info) {
    base.CollisionCheck(info);

    if (info.other.GetCategory() == CategoryBits.PLAYER) {
      Player player = info.other.GetUserData() as Player;
      if (player != null) {
        if (player.IsInvincible()) {
          player.SetAngry();
        }
        hitNormal = info.normal;
        Die();
      }
    }
  }
}
