// The engine's part: boots the game, runs the frame loop and turns typed lines into input.
using System;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        boot();
        string l_sLine;
        while (!Application.isQuitting && (l_sLine = Console.ReadLine()) != null)
        {
            string[] l_asWords = l_sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string l_sCommand = l_asWords.Length > 0 ? l_asWords[0] : "";
            if (l_sCommand == "quit")
            {
                break;
            }
            if (l_sCommand == "press")
            {
                EngineLoop.hold(l_asWords[1..]);
                EngineLoop.runFrame();
            }
            else if (l_sCommand == "frames" && l_asWords.Length == 2 && int.TryParse(l_asWords[1], out int l_iFrames))
            {
                EngineLoop.runFrames(l_iFrames);
            }
            else
            {
                TMPro.TMP_InputField.typeLine(l_sLine);
                EngineLoop.runFrame();
            }
        }
        if (!Application.isQuitting)
        {
            Application.Quit();
        }
        return 0;
    }

    // The game's bootstrap object is created here (SystemManager, once it exists); until then the scene stays empty.
    static void boot()
    {
    }
}
