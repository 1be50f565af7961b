/*
 * Holds one DragonBones armature built in Unity in a single field that every method reads or
 * replaces. A caller either hands in an existing component, or Load builds a new one from skeleton
 * and texture data through the shared factory, first destroying the previous armature's
 * GameObject. The other methods pass transform, sorting layer, event and animation calls on to
 * that armature, and only SetAnim and FadeIn do nothing when none is set.
 */
using UnityEngine;
using DragonBones;

public class DragonBonesWrapper {
   private UnityArmatureComponent armatureComponent;

   public DragonBonesWrapper()
   {
      
   }

   /// <summary>
   /// A null component makes the constructor load the Rambo assets instead, so the wrapper still
   /// ends up with an armature.
   /// </summary>
   public DragonBonesWrapper(UnityArmatureComponent component)
   {
      if (component != null) {
         armatureComponent = component;
         return;
      }

      Load ("Rambo/Rambo_ske", "Rambo/Rambo_tex", "Rambo");
   }

   public void SetArmatureComponent(UnityArmatureComponent component)
   {
      // A null argument keeps the current armature rather than clearing it.
      if (component != null) {
         armatureComponent = component;
      }
   }

   public void Load(string dragonBonesDataURL, string textureURL, string armatureName)
   {
      if (armatureComponent != null) {
         Object.Destroy (armatureComponent.gameObject);
         armatureComponent = null;
      }

      UnityFactory factory = UnityFactory.factory;
      factory.LoadDragonBonesData(dragonBonesDataURL, null, 0.01f);
      factory.LoadTextureAtlasData(textureURL, null, 0f);
      armatureComponent = factory.BuildArmatureComponent (armatureName, null, null, null, null);

      armatureComponent.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
   }

   public void SetParent(Transform transform)
   {
      // Setting transform.parent keeps the world position, so the zero local position from Load
      // may change after reparenting.
      armatureComponent.transform.parent = transform;
   }

   public void SetScale(float scale)
   {
      // Z stays 1, so a scale of 0.5 halves only width and height.
      armatureComponent.transform.localScale = new Vector3 (scale, scale, 1);
   }

   public void SetAnim(string animName, int playTime = -1)
   {
      if (armatureComponent != null) {
         armatureComponent.animation.Play (animName, playTime);
      }
   }

   public void SetLayer(string layerName)
   {
      armatureComponent.sortingLayerName = layerName;
   }

   public void AddEventListener(string eventName, ListenerDelegate<EventObject> listener)
   {
      armatureComponent.AddEventListener(eventName, listener);
   }

   public void FadeIn(string animationName, float fadeInTime = -1f, int playTimes = -1, int layer = 0, string group = null, AnimationFadeOutMode fadeOutMode = AnimationFadeOutMode.SameLayerAndGroup, bool additiveBlending = false, bool displayControl = true, bool pauseFadeOut = true, bool pauseFadeIn = true)
   {
      if (armatureComponent != null) {
         armatureComponent.animation.FadeIn (animationName, fadeInTime, playTimes, layer, group, fadeOutMode, additiveBlending, displayControl, pauseFadeOut, pauseFadeIn);
      }
   }
}
