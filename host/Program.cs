// The start: does the engine player's part. It creates the objects that the game's first scene starts from,
// then runs the frame loop until the game quits or the given number of frames has run.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = 600;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--frames")
            {
                frames = int.Parse(args[i + 1]);
            }
        }

        Debug.Log("Starting: running " + frames + " frames.");
        EngineLoop.RunFrames(frames);
        Debug.Log("Stopped after " + Time.frameCount + " frames (" + Time.time.ToString("0.00") + " s of game time)" + (EngineLoop.QuitRequested ? ": the game quit." : "."));
        return 0;
    }
}
