/*
 * Picks a name not already in existing by appending the smallest number from 1 upward: with p
 * "Btn" and existing {Btn, Btn1}, the result is Btn2.
 */
namespace ObservatoryLib;
using System;
using System.Collections.Generic;

/// <summary>
/// Helpers for naming buttons.
/// </summary>
public static class NameHelpers
{
    public static string NextName(string p, List<string> existing)
    {
        if (!existing.Contains(p)) { return p; }

        int n = 1;
        string attempt = p + n;
        
        while (existing.Contains(attempt)) { attempt = p + ++n; }
        return attempt;
    }
}
