using Object = UnityEngine.Object;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ObjectModelTests
{
    [Serializable]
    public class Nested { public GameObject target; }

    public class Holder : MonoBehaviour
    {
        public GameObject child;
        [SerializeField] Holder self;
        public List<Transform> parts = new List<Transform>();
        public Nested nested = new Nested();
        public Material shared;
        public int awakes;
        public Holder Self { get { return self; } set { self = value; } }
        void Awake() { awakes++; }
    }

    public class Probe : MonoBehaviour
    {
        public List<string> log = new List<string>();
        public IEnumerator routine;
        void Awake() { log.Add("Awake"); }
        void OnEnable() { log.Add("OnEnable"); }
        void Start() { log.Add("Start"); if (routine != null) StartCoroutine(routine); }
        void Update() { log.Add("Update"); }
        void OnDisable() { log.Add("OnDisable"); }
        void OnDestroy() { log.Add("OnDestroy"); }
    }

    public ObjectModelTests() { UnityHost.Reset(); }

    [Fact]
    public void DestroyedObjectEqualsNullFromTheEndOfTheFrame()
    {
        var go = new GameObject("a");
        Probe p = go.AddComponent<Probe>();
        Object.Destroy(go);
        Assert.True(go != null);
        UnityHost.Step();
        Assert.True(go == null);
        Assert.True(p == null);
        Assert.False(p);
        Assert.Equal("OnDestroy", p.log[p.log.Count - 1]);
        Assert.Null(GameObject.Find("a"));
    }

    [Fact]
    public void InstantiateRemapsReferencesInsideTheHierarchyAndSharesAssets()
    {
        var prefab = new GameObject("Prefab");
        prefab.SetActive(false);
        Holder h = prefab.AddComponent<Holder>();
        var child = new GameObject("Child");
        child.transform.SetParent(prefab.transform);
        h.child = child;
        h.Self = h;
        h.parts.Add(child.transform);
        h.nested.target = child;
        h.shared = new Material();

        Holder c = Object.Instantiate(h);
        GameObject cloneChild = c.transform.GetChild(0).gameObject;
        Assert.Equal("Prefab(Clone)", c.name);
        Assert.NotSame(child, cloneChild);
        Assert.Same(cloneChild, c.child);
        Assert.Same(c, c.Self);
        Assert.Same(cloneChild.transform, c.parts[0]);
        Assert.Same(cloneChild, c.nested.target);
        Assert.NotSame(h.nested, c.nested);
        Assert.Same(h.shared, c.shared);
        Assert.Equal(0, c.awakes);

        GameObject live = Object.Instantiate(c.gameObject, Vector3.zero, Quaternion.identity);
        live.SetActive(true);
        Assert.Equal(1, live.GetComponent<Holder>().awakes);
    }

    static IEnumerator Outer(List<int> frames)
    {
        yield return Inner();
        frames.Add(1);
    }

    static IEnumerator Inner()
    {
        yield return new WaitForSeconds(0.5f);
    }

    [Fact]
    public void NestedCoroutineWaitsForScaledSeconds()
    {
        var frames = new List<int>();
        var go = new GameObject();
        go.AddComponent<Probe>().routine = Outer(frames);
        UnityHost.Step(); // Start runs and yields at time 1/30
        Time.timeScale = 0.5f;
        UnityHost.Run(29);
        Assert.Empty(frames);
        UnityHost.Step(); // 1/30 + 30/60: the wait is over
        Assert.Single(frames);
    }

    [Fact]
    public void InactiveObjectWakesOnSetActiveAndStartsTheNextFrame()
    {
        var go = new GameObject();
        go.SetActive(false);
        Probe p = go.AddComponent<Probe>();
        UnityHost.Step();
        Assert.Empty(p.log);
        go.SetActive(true);
        Assert.Equal(new[] { "Awake", "OnEnable" }, p.log);
        UnityHost.Step();
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, p.log);

        var ticks = new List<int>();
        p.StartCoroutine(Ticks(ticks));
        go.SetActive(false);
        go.SetActive(true);
        UnityHost.Run(2);
        Assert.Single(ticks);
    }

    static IEnumerator Ticks(List<int> ticks)
    {
        while (true) { ticks.Add(0); yield return null; }
    }
}
