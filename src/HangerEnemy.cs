/*
 * Implements an enemy that hangs on a rope with gravity off. It drops when the player's approach
 * timing calls for it, slows to a stop, waits, then climbs back to its start height and unspawns.
 * On its first IDLE update it raycasts straight down against walls to find the ground.
 * ShouldGoDown uses that height to pick a constant deceleration, which DOWN applies until the body
 * stops or lands. SyncPosition stretches the rope between the start height and the drawn position.
 */
using UnityEngine;

public class HangerEnemy : Character {
  enum State {
    IDLE,
    DOWN,
    STAY,
    UP
  }

  private Transform ropeNode;

  private State state;
  /// <summary>
  /// Seconds left in STAY before climbing back up.
  /// </summary>
  private float timer;

  private float meetTime;
  private float minDownTime;

  private float downStartSpeed;
  private float upSpeed;
  private float stopTime;

  private float groundOffset;
  private bool hasDetectedGround;
  /// <summary>
  /// Y of the first wall hit below the start point, or 0 when the ray finds nothing.
  /// </summary>
  private float groundHeight;

  // from foot to body centerY
  private float height;
  /// <summary>
  /// Upward deceleration recomputed by ShouldGoDown on every IDLE frame; DOWN keeps applying the
  /// last value.
  /// </summary>
  private float accel;
  private Vector2 startPosition;

  public HangerEnemy() {}

  public override void Reset() {
    base.Reset();
    state = State.IDLE;
    hasDetectedGround = false;
    ropeNode = null;
  }

  protected override void SetGameObject(GameObject gameObject) {
    base.SetGameObject(gameObject);
    ropeNode = transform.Find("Rope");
  }

  protected override void SetupBody() {
    base.SetupBody();

    body.SetCategory(CategoryBits.ENEMY);
    body.SetStatic(false);
    body.SetMass(1f);
    body.SetMask(179);
    // With gravity off, it moves only by the velocities and accelerations set in UpdateState.
    body.SetGravityScale(0);
  }

  protected override void InitObjectDef(ObjectDef objectDef) {
    base.InitObjectDef(objectDef);

    HangerEnemyDef hangerEnemyDef = objectDef as HangerEnemyDef;
    meetTime = hangerEnemyDef.meetTime;
    downStartSpeed = hangerEnemyDef.downStartSpeed;
    upSpeed = hangerEnemyDef.upSpeed;
    stopTime = hangerEnemyDef.stopTime;
    minDownTime = hangerEnemyDef.minDownTime;
    groundOffset = hangerEnemyDef.groundOffset;
  }

  /// <summary>
  /// The first section property is an invariant-culture float added to meetTime; for example "0.5"
  /// turns a meetTime of 1 into 1.5.
  /// </summary>
  public override void InitSectionProperties(string[] properties) {
    if (properties == null || properties.Length < 1) {
      return;
    }

    float meetTimeOffsetTime = float.Parse(properties[0], System.Globalization.CultureInfo.InvariantCulture);

    meetTime += meetTimeOffsetTime;
  }

  protected override void PostInit() {
    startPosition = position;
    // Distance from the physics position down to the bottom of the body's bounds; it needs the
    // body already set up.
    height = position.y - body.GetAABB().min.y;
  }

  private void SetState(State newState) {
    if (newState == state) {
      return;
    }

    state = newState;
  }

  void DetectGround() {
    RALNELIO.RayCastInfo info = new RALNELIO.RayCastInfo();
    info.fraction = 1;
    // Casts from the current position down to the screen bottom, keeping the x coordinate.
    bool detected = Game.Instance.RayCast(position, new Vector2(position.x, Game.Instance.GetScreenBottom()), CategoryBits.WALL, ref info);

    if (detected) {
      groundHeight = info.point.y;
    } else {
      groundHeight = 0;
    }
  }

  /// <summary>
  /// Chooses a fall time and a deceleration that brings downStartSpeed to zero over that time. The
  /// distance covered, v*t - a*t*t/2, works out to v*t/2. It goes down once that distance fits
  /// above the ground minus height and groundOffset. Example: player 20 to the left at speed 5 with
  /// meetTime 1 gives t = 3; with v = 4, accel is 1.33 and the distance is 12 - 6 = 6. dx is
  /// clamped at 0, so a player on the right gives t = minDownTime.
  /// </summary>
  bool ShouldGoDown() {
    if (!Game.Instance.IsPlayerPlaying()) {
      return false;
    }

    Vector2 playerPosition = Game.Instance.GetPlayerPosition();
    float dx = Mathf.Max(position.x - playerPosition.x, 0);
    float playerSpeed = Game.Instance.GetPlayerTargetSpeed();
    float downTime = Mathf.Max(dx / playerSpeed - meetTime, minDownTime);

    accel = downStartSpeed / downTime;

    float downHeight = position.y - groundHeight - height - groundOffset;

    float startDownHeight = downStartSpeed * downTime - accel * downTime * downTime * 0.5f;

    if (startDownHeight <= downHeight) {
      return true;
    }

    return false;
  }

  protected override void UpdateState(float dt) {
    if (state == State.IDLE) {
      if (!hasDetectedGround) {
        hasDetectedGround = true;
        DetectGround();
      }

      if (ShouldGoDown()) {
        body.SetVelocity(downStartSpeed * Vector2.down);
        SetState(State.DOWN);
      }
    } else if (state == State.DOWN) {
      Vector2 velocity = body.GetVelocity();
      // Stops when it touches ground or when the deceleration has brought the vertical speed to
      // zero or upward. Force and velocity are cleared so it hangs still for stopTime.
      if (groundContact || velocity.y >= 0) {
        body.ClearForce();
        body.SetVelocity(Vector2.zero);
        timer = stopTime;
        SetState(State.STAY);
      } else {
        body.SetAccel(accel * Vector2.up);
      }
    } else if (state == State.STAY) {
      // Velocity is zeroed every frame so nothing moves it while waiting.
      body.SetVelocity(Vector2.zero);
      timer -= dt;
      if (timer < 0) {
        SetState(State.UP);
      }
    } else {
      // Climbs at a constant upSpeed and unspawns as soon as it is back at or above its start
      // height.
      if (position.y >= startPosition.y) {
        MarkUnspawn();
      } else {
        body.SetVelocity(upSpeed * Vector2.up);
      }
    }
  }

  public override void SyncPosition(float ratio = 1f) {
    base.SyncPosition(ratio);

    // Rope length runs from the start height to the drawn position, at least 1. For example, 3
    // units below start gives localPosition y 1.5 and scale y 3.
    float ropeLen = Mathf.Max(startPosition.y - displayPosition.y, 1f);
    ropeNode.localPosition = Vector3.up * ropeLen / 2;
    Vector3 ropeScale = ropeNode.localScale;
    ropeScale.y = ropeLen;
    ropeNode.localScale = ropeScale;
  }

  /// <summary>
  /// Same contact rule as other enemies: an invincible player kills it and turns angry, and
  /// otherwise a living player is killed.
  /// </summary>
  protected override void CollisionCheck(RALNELIO.CollisionInfo info) {
    base.CollisionCheck(info);

    if (info.other.GetCategory() == CategoryBits.PLAYER) {
      Player player = info.other.GetUserData() as Player;
      if (player != null) {
        if (player.IsInvincible()) {
          Die();
          player.SetAngry();
        } else if (player.IsAlive()) {
          Game.Instance.KillPlayer();
        }
      }
    }
  }
}
