/*
 * Implements a crate that breaks when an invincible player or a weapon touches it, spawning one
 * level object picked at random from its configured names at its position. A living,
 * non-invincible player who touches it is killed instead.
 */
using UnityEngine;

public class HiddenBox : LevelObject {
  private string[] hiddenObjectNames;

  public HiddenBox() {}

  public override void Reset() {
    base.Reset();

    hiddenObjectNames = null;
  }

  protected override void InitObjectDef(ObjectDef objectDef) {
    base.InitObjectDef(objectDef);

    HiddenBoxDef hiddenBoxDef = objectDef as HiddenBoxDef;
    hiddenObjectNames = hiddenBoxDef.hiddenObjectNames;
  }

  protected override void SetupBody() {
    base.SetupBody();

    body.SetCategory(CategoryBits.HITABLE_CRATE);
    body.SetMask(CategoryBits.PLAYER | CategoryBits.WEAPON);
    // Routes contacts on this body to the CollisionCheck method below.
    body.SetCollisionNotifyCallback(CollisionCheck);
  }

  private void Unbox() {
    // Once marked for unspawn it does nothing, so several hits in one frame spawn only one object.
    if (needUnspawn == true) {
      return;
    }
    MarkUnspawn();

    // The integer Random.Range excludes its upper bound, so the index runs from 0 to Length - 1.
    int index = Random.Range(0, hiddenObjectNames.Length);
    ObjectSpawner.Instance.SpawnLevelObject(hiddenObjectNames[index], position);
  }

  protected void CollisionCheck(RALNELIO.CollisionInfo info) {
     int category = info.other.GetCategory();
     if (category == CategoryBits.PLAYER) {
       Player player = info.other.GetUserData() as Player;
       if (player != null) {
         if (player.IsInvincible()) {
           player.SetAngry();
           Unbox();
         } else if (player.IsAlive()) {
           Game.Instance.KillPlayer();
         }
       }
     } else if (category == CategoryBits.WEAPON) {
       Unbox();
     }
  }
}
