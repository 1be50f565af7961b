/*
 * A sensor cage that holds a spare player character and releases it on contact. PostInit takes the
 * next player object from Game and parents it to the cage's Player node. A category 2 contact
 * while the player is playing hands that object back to Game at the cage position and unspawns the
 * cage. If the cage is unspawned first, Unspawn detaches and hides the held object instead.
 */
using UnityEngine;

public class Cage : LevelObject
{
    private Transform       playerNode;
    private GameObject      playerGameObject;
    private string          playerName;

    public Cage()
    {
    }

    public override void Reset()
    {
        base.Reset();

        playerNode = null;
        playerGameObject = null;
    }

    protected override void SetGameObject(GameObject gameObject)
    {
        base.SetGameObject(gameObject);

        playerNode = transform.Find("Player");
    }

    protected override void SetupBody()
    {
        base.SetupBody();

        body.SetCategory(8);
        body.SetMask(2);
        body.SetSensor(true);
        body.SetCollisionNotifyCallback(CollisionCheck);
    }

    protected override void PostInit()
    {
        // customize player
        playerGameObject = Game.Instance.GetNextPlayerGameObject();
        playerGameObject.SetActive(true);
        playerGameObject.transform.parent = playerNode;
        playerGameObject.transform.localPosition = Vector3.zero;

        ObjectSpawner.Instance.PlayerCageInit(playerGameObject);
    }

    protected void CollisionCheck(RALNELIO.CollisionInfo info)
    {
        // Stops a second contact before removal from pushing the player again; playerGameObject is
        // already null by then.
        if (needUnspawn)
        {
            return;
        }

        if (info.other.GetCategory() == 2 && Game.Instance.IsPlayerPlaying())
        {
            // return player to Game
            playerGameObject.transform.SetParent(null);
            Game.Instance.PushPlayer(playerGameObject, position);
            playerGameObject = null;

            // breaked
            MarkUnspawn();
        }
    }

    override public void Unspawn()
    {
        base.Unspawn();

        if (playerGameObject != null)
        {
            playerGameObject.transform.parent = null;
            playerGameObject.transform.localPosition = Vector3.zero;
            playerGameObject.SetActive(false);

            playerGameObject = null;
        }
    }
}
