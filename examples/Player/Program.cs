using System;
using System.Threading;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Does the Unity player's part: loads the launcher's scene and runs frames until Application.Quit.
    /// Each line typed on standard input is the name of a button to click.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var scene = Scene.Build();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var name = line.Trim();
                    if (name.Length > 0)
                        PlayerLoop.Post(() => scene.Click(name));
                }
            }) { IsBackground = true }.Start();
            PlayerLoop.RunUntilQuit();
        }
    }
}
