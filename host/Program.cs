// The start: does the engine player's part. It creates the objects that the game's first scene starts from,
// then runs the frame loop until the game quits or the given number of frames has run.
using LanlaLin;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = 600;
        string stage = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--frames")
            {
                frames = int.Parse(args[i + 1]);
            }
            else if (args[i] == "--stage")
            {
                stage = args[i + 1];
            }
        }

        Debug.Log("Starting: running " + frames + " frames.");
        FirstScene.Create();
        if (stage != null)
        {
            // The player picks a stage, as the main menu's Play does; the game saves it.
            ProgressionManager.Instance.SetStage(Resources.Load<ProgressionStageData>("Progression/Stages/" + stage));
        }
        EngineLoop.RunFrames(frames);
        Debug.Log("Stopped after " + Time.frameCount + " frames (" + Time.time.ToString("0.00") + " s of game time)" + (EngineLoop.QuitRequested ? ": the game quit." : "."));
        return 0;
    }
}
