// Stands in for the atlas SDK's bridge types: the native result codes, the bridge status flags and the creation settings.
using System;

namespace atlas
{
    /// <summary>
    /// Codes returned by the native library; the values match stubs/Atlas/Atlas.c.
    /// </summary>
    public enum ResponseValue
    {
        SUCCESS = 0,
        BRIDGE_NOT_CREATED = 1,
        CALLBACK_IS_NULL = 2,
        CALLBACK_SAVED = 3,
    }

    [Flags]
    public enum BridgeStatus
    {
        NONE = 0,
        CREATED = 1,
        INITIALIZED = 2,
        PAUSED = 4,
        ONLINE = 8,
    }

    /// <summary>
    /// Sent to the library as JSON when it is created.
    /// </summary>
    [Serializable]
    public class GameConfig
    {
        public string version;
    }
}
