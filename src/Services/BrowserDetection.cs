/*
 * Lists installed web browsers by reading the machine-wide StartMenuInternet registry keys in both
 * the native and the WOW6432Node view. For each entry it takes the default-value name and the
 * executable from its open command. One shared HashSet, compared case-insensitively, drops a path
 * already seen in an earlier entry or view. Registry errors are swallowed, so the list may come
 * back empty, but GetBrowsers does not throw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace GarviLia.Services
{
    public sealed class Browser
    {
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public static class BrowserDetection
    {
        public static List<Browser> GetBrowsers()
        {
            var browsers = new List<Browser>();
            var seenPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            TryReadFromRegistry(browsers, seenPaths, @"SOFTWARE\Clients\StartMenuInternet");
            TryReadFromRegistry(browsers, seenPaths, @"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");

            return browsers;
        }

        private static void TryReadFromRegistry(List<Browser> browsers, HashSet<string> seenPaths, string regPath)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (key == null) return;

                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        // The per-entry try keeps one unreadable subkey from stopping the rest of
                        // the scan.
                        try
                        {
                            using (var subKey = key.OpenSubKey(subKeyName))
                            {
                                if (subKey == null) continue;

                                // GetValue(null) reads the key's default value; a blank one falls
                                // back to the subkey name.
                                var displayName = subKey.GetValue(null)?.ToString();
                                if (string.IsNullOrWhiteSpace(displayName))
                                    displayName = subKeyName;

                                string exePath = null;
                                using (var cmdKey = subKey.OpenSubKey(@"shell\open\command"))
                                {
                                    if (cmdKey != null)
                                    {
                                        var raw = (cmdKey.GetValue(null)?.ToString() ?? string.Empty).Trim();
                                        // Strips the outer quotes and keeps the text before the
                                        // next quote, so "C:\B\b.exe" --x gives C:\B\b.exe; an
                                        // unquoted command keeps its arguments, since only quotes
                                        // split it.
                                        exePath = raw.Trim('"').Split('"')[0].Trim();
                                    }
                                }

                                if (string.IsNullOrWhiteSpace(exePath)) continue;
                                if (seenPaths.Contains(exePath)) continue;

                                seenPaths.Add(exePath);
                                browsers.Add(new Browser { Name = displayName, Path = exePath });
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
    }
}
