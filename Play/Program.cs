using System;
using UnityEngine;

/// <summary>
/// The start: `dotnet run --project Play -- [--seed N]`, then one command a line on stdin.
/// </summary>
public static class Program
{
    public static void Main(string[] Arguments)
    {
        int Index = Array.IndexOf(Arguments, "--seed");
        int? Seed = (Index >= 0 && Index + 1 < Arguments.Length) ? int.Parse(Arguments[Index + 1]) : (int?)null;

        using (Session Session = new Session(Console.Out, Seed))
        {
            string Line;
            while (!Host.QuitRequested && (Line = Console.ReadLine()) != null)
            {
                Session.Execute(Line);
            }
        }
    }
}
