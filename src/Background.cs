/*
 * Runs a stack of parallax background layers and the sensor bodies they add to the game's physics.
 * Awake drops layers whose LevelOfDetailRequire exceeds Shader.globalMaximumLOD, initialises the
 * rest and registers their bodies with Game. Each Run moves the background to the camera's x,
 * scrolls every layer by that x, copies each body's position and active state from its transform,
 * and runs an optional nested background. Layer Init clears the layer's camera, so SetGameCamera
 * must come after Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class Background : MonoBehaviour
{
    private Transform cachedTransform;
    private GameCamera gameCamera;
    
    public List<BackgroundLayerProcessor> layerProcessors;
    private Background subBackground;
    
    private List<PhysicsObject> physicsObjects;

    [System.Serializable]
    public struct PhysicsObjectInfo
    {
        public Vector2 min;
        public Vector2 max;
        public Transform transform;
        public string name;
    }

    /// <summary>
    /// Ties a physics body to the transform it follows and to the name SetCollisionNotifyCallback
    /// matches.
    /// </summary>
    public class PhysicsObject
    {
        public RALNELIO.Body body;
        public Transform transform;
        public string name;
    }


    private void Awake()
    {
        physicsObjects = new List<PhysicsObject>();

        subBackground = null;
        cachedTransform = base.transform;
        // Layers to remove are gathered first because a List cannot change while foreach walks it.
        List<BackgroundLayerProcessor> toRemove = new List<BackgroundLayerProcessor>();

        foreach (var layer in layerProcessors)
        {
            if (layer.LevelOfDetailRequire > Shader.globalMaximumLOD)
            {
                toRemove.Add(layer);

            }
        }

        foreach (var layer in toRemove)
        {
            // Dropped layers are also deactivated, so they neither render nor run.
            layer.gameObject.SetActive(false);
            layerProcessors.Remove(layer);
        }

        foreach (var layer in layerProcessors)
        {
            layer.Init();
            layer.AddPhysicObjects(ref physicsObjects);
        }

        int numPhysicObjects = physicsObjects.Count;
        for (int i = 0; i < numPhysicObjects; ++i)
        {
            PhysicsObject pObj = physicsObjects[i];
            Game.Instance.AddBody(pObj.body);
        }
    }

    /// <summary>
    /// Takes every body out of the game and forgets it. Kill calls this before destroying the
    /// object, so no body outlives it.
    /// </summary>
    public void ClearPhysicsObjects()
    {
        int numPhysicObjects = physicsObjects.Count;
        for (int i = 0; i < numPhysicObjects; ++i)
        {
            PhysicsObject pObj = physicsObjects[i];
            Game.Instance.RemoveBody(pObj.body);

        }

        physicsObjects.Clear();
    }

    public void Kill()
    {
        ClearPhysicsObjects();
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Every body with a matching name gets the callback. A name with no match changes nothing.
    /// </summary>
    public void SetCollisionNotifyCallback(string name, RALNELIO.CollisionNotifyDelegate callback)
    {
        int numPhysicObjects = physicsObjects.Count;
        for (int i = 0; i < numPhysicObjects; ++i)
        {
            PhysicsObject pObj = physicsObjects[i];
            if (pObj.name.Equals(name))
            {
              pObj.body.SetCollisionNotifyCallback(callback);
            }
        }
    }

    public void Reset()
    {
        foreach (BackgroundLayerProcessor layer in layerProcessors)
        {
            layer.Reset();
        }
    }

    public void SetGameCamera(GameCamera gameCamera)
    {
        this.gameCamera = gameCamera;

        foreach (BackgroundLayerProcessor layer in layerProcessors)
        {
            layer.SetCamera(gameCamera);
        }

        if (subBackground != null)
        {
            subBackground.SetGameCamera(gameCamera);
        }
    }

    public void SetSubBackground(Background background)
    {
        // The nested background takes the current camera at once, so background must not be null.
        subBackground = background;
        subBackground.SetGameCamera(gameCamera);
    }

    public Background GetSubBackground()
    {
        return subBackground;
    }

    public void Run(float dt)
    {
        // Without a camera, layers are neither moved nor scrolled, but bodies are still synced.
        if (gameCamera != null)
        {
            Vector2 cameraPos = gameCamera.GetDisplayPosition();
            Vector2 localPos = cachedTransform.localPosition;
            localPos.x = cameraPos.x;
            cachedTransform.localPosition = localPos;

            float moveTarget = cameraPos.x;
            foreach (BackgroundLayerProcessor layer in layerProcessors)
            {
                layer.Run(dt, moveTarget);
            }
        }

        int numPhysicObjects = physicsObjects.Count;
        for (int i = 0; i < numPhysicObjects; ++i)
        {
            PhysicsObject pObj = physicsObjects[i];
            RALNELIO.Body body = pObj.body;
            // Bodies start disabled. Here each one follows its transform's world position and is
            // enabled only while that object is itself active.
            body.SetPosition(pObj.transform.position);
            body.SetEnabled(pObj.transform.gameObject.activeSelf);
        }

        if(subBackground != null)
        {
            subBackground.Run(dt);
        }
        
    }
}
