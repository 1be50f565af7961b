using System;
using System.Collections.Generic;
 
public static class TypeCache {
    private static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

    /// <summary>
    /// Takes full type string, computes type lookup in dictionary to
    /// quickly lookup type metadata.  If not present, traditional
    /// lookup is done and entry is cached.
    /// </summary>
    public static Type GetType(string typeName) {
        Type type = null;

        // Types that cannot be found are not cached, so a repeated lookup of a missing name always
        // searches again.
        if(cache.TryGetValue(typeName, out type))
            return type;
 
        type = Type.GetType(typeName);
 
        if (type != null)
            cache.Add(typeName, type);
 
        return type;
    }
}
