/*
 * The start: registers the scene builder as scene 0 and hands over to the engine's host loop,
 * which loads it and plays the commands read from standard input.
 */
using System;
using UnityEngine;

public static class Program
{
    static void Main(string[] args) {
        SceneBuilder.testMode = Array.IndexOf(args, "--test-mode") >= 0;
        Engine.RegisterScene(0, SceneBuilder.Build);
        Engine.Run(args, Console.In);
    }
}
