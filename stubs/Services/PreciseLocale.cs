// Stand-in for the native locale plugin: the device's language id in "en_US" style, taken
// from the environment (the current UI culture, else LANG).
using System;
using System.Globalization;

public static class PreciseLocale
{
    public static string GetLanguageID()
    {
        string name = CultureInfo.CurrentUICulture.Name;
        if (name.Length == 0)
        {
            // LANG looks like "en_US.UTF-8"; "C" and "POSIX" name no language.
            name = (Environment.GetEnvironmentVariable("LANG") ?? string.Empty).Split('.', '@')[0];
            if (name == "C" || name == "POSIX")
            {
                name = string.Empty;
            }
        }
        return name.Replace('-', '_');
    }
}
