// GartaNix.Singleton<T> is the global Singleton<T> under the name MenuMain uses.
namespace GartaNix { public class Singleton<T> : global::Singleton<T> where T : class, new() {} }
