using System;

/// <summary>
/// The game's start: builds the scene, then reads commands from standard input to its end.
/// </summary>
public static class Program
{
    public static int Main()
    {
        UnityEngine.Social.StandInDeclinesSignIn = Environment.GetEnvironmentVariable("SIGN_IN") == "decline";
        GameHost host = new GameHost(Console.Out);
        host.Start();

        string line;
        while (!UnityEngine.Application.QuitRequested && (line = Console.In.ReadLine()) != null)
        {
            host.Execute(line);
        }
        return 0;
    }
}
