using UnityEngine;

namespace Start
{
    // The makers' own test scenes and the sprite tool, built in code.
    public static class TestScenes
    {
        public static void Register()
        {
        }
    }
}
