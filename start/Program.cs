using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    // The start: does Unity's part. It builds the first scene, runs frames and reads one command a line.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Scenes.Register();
            SceneManager.LoadScene(args.Length > 0 ? args[0] : "boot", LoadSceneMode.Additive);
            UnityHost.Step();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    if (!Commands.Run(line, Console.Out) || UnityHost.QuitRequested)
                    {
                        return 0;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(line + ": " + e.Message);
                }
            }
            UnityHost.ApplicationQuit();
            return 0;
        }
    }
}
