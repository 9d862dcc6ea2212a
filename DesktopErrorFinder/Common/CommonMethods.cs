/*
 * Gathers static helpers for the rest of the application: cleaning text, turning flat coordinate
 * arrays into DPI-scaled screen rectangles, and reading the language and dialect lists from
 * Constants with localized names. It also matches process names against the configured app lists
 * and reads system facts such as screen size, processor ID and version. Split cuts the coordinate
 * arrays into groups of four. To detect installed software, it checks the registry first and
 * starts PowerShell queries only after that.
 */
using Interop.UIAutomationClient;
using DesktopErrorFinder.Database.ClassModels;
using DesktopErrorFinder.LanguageResource;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Management;

namespace DesktopErrorFinder.Common
{
    public static class CommonMethods
    {
        private const int WM_SETTEXT = 12;

        /// <summary>
        /// Replaces the characters in Constants.AlertEscapeChar and Constants.FormFeedCharacter,
        /// and every UTF-16 surrogate code unit, with U+2063. A null input stays null through the
        /// first two steps and comes back as an empty string.
        /// </summary>
        public static string FilterText(string str)
        {
            str = str?.Replace(Constants.AlertEscapeChar, "\u2063");
            str = str?.Replace(Constants.FormFeedCharacter, "\u2063");
            // \p{Cs} matches each surrogate half on its own, so a surrogate pair becomes two
            // U+2063 characters and this step keeps the string length.
            str = Regex.Replace(str ?? string.Empty, @"\p{Cs}", "\u2063");
            return str;
        }

        /// <summary>
        /// Yields chunks of exactly size elements. With 10 elements and size 4 it yields two chunks
        /// and drops the last two elements, and a size of 0 throws DivideByZeroException once
        /// enumeration starts.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this T[] arr, int size)
        {
            for (var i = 0; i < arr.Length / size; i++)
            {
                yield return arr.Skip(i * size).Take(size);
            }
        }


        public static bool EqualTo(this string strA, string strB)
        {
            return string.Equals(strA, strB, StringComparison.OrdinalIgnoreCase);
        }
        #region rect things
        public static Rectangle FromLTRB(this tagRECT tagRECT)
        {
            return Rectangle.FromLTRB(tagRECT.left, tagRECT.top, tagRECT.right, tagRECT.bottom);
        }
        /// <summary>
        /// Reads the array as left, top, width, height quadruples. Convert.ToInt32 rounds half to
        /// even, so [10.5, 20.6, 100, 15] gives left 10, top 21, width 100 and height 15 before
        /// ScaleForDpi runs.
        /// </summary>
        public static List<Rectangle> ConvertToRectangles(double[] boundingRec)
        {
            var r = new List<Rectangle>();
            var splittedGroup = boundingRec.Split(4);
            r.AddRange(
                from pos in splittedGroup
                let position = pos.ToList()
                let width = Convert.ToInt32(position[2])  //convert to int
                let height = Convert.ToInt32(position[3]) //convert to int
                let left = Convert.ToInt32(position[0]) //convert to int
                let top = Convert.ToInt32(position[1]) //convert to int
                select ScreenHelper.ScaleForDpi(new Rectangle(left, top, width, height))
                );

            return r;
        }


        /// <summary>
        /// Uses the same quadruple layout as the other overload, but replaces the given height with
        /// one derived from fontSize and the overlay's vertical DPI relative to 96.
        /// </summary>
        public static List<Rectangle> ConvertToRectangles(double[] boundingRec, double fontSize)
        {
            var r = new List<Rectangle>();
            var splittedGroup = boundingRec.Split(4);
            foreach (var pos in splittedGroup)
            {
                var position = pos.ToList();
                var width = Convert.ToInt32(position[2]);
                //this calculation was made by trial and err with 12 and 18 font      
                var height = Convert.ToInt32(Math.Ceiling((1.368 * fontSize + 5.848))); // conver to int
                // For fontSize 12: 1.368*12+5.848 = 22.264, which rounds up to 23; at 144 DPI this
                // becomes ceil(23*1.5) = 35, and ScaleForDpi is still applied afterward.
                height = Convert.ToInt32(Math.Ceiling(height * (ScreenHelper.OverlayPixelsPerInchY / 96.0)));

                var left = Convert.ToInt32(position[0]); // convert to int
                var top = Convert.ToInt32(position[1]); // convert to int
                r.Add(ScreenHelper.ScaleForDpi(new Rectangle(left, top, width, height)));
            }

            return r;
        }
        #endregion



        /// <summary>
        /// Math.Round rounds half to even, so 2.5 gives 2 and 3.5 gives 4. NaN, or a value outside
        /// the int range, fails TryParse and returns 0.
        /// </summary>
        public static int ToInt(this double nm)
        {
            int.TryParse(Math.Round(nm).ToString(), out var result);
            return result;
        }

        /// <summary>
        /// Matches the ID exactly and case-sensitively against the localized dialect list, so an
        /// unknown ID yields an empty list.
        /// </summary>
        public static List<Models.LanguageVairant> GetLanguageDialects(string languageId)
        {
            return GetAllDialects().Where(x => x.LanguageID == languageId).ToList();
        }
        public static List<Models.Language> GetMotherTongueLanguages()
        {
            return Constants.DefaultLanguages.Where(x => x.UsedForMotherTongue).ToList();
        }

        public static bool IsSupportedApp(string processName)
        {
            return Constants.SupportedApps.Any(x => x.ProcessName.EqualTo(processName));
        }

        public static List<Models.Language> GetDefaultLanguages()
        {
            var languages = new List<Models.Language>();
            Constants.DefaultLanguages.ForEach(x =>
            {
                var name = LocalizationProvider.GetLocalizedString(x.LanguageID);
                // When the lookup returns the key unchanged, no translation is taken to exist and
                // the current name is kept.
                x.LanguageName = (name == x.LanguageID) ? x.LanguageName : name;
                languages.Add(x);
            });
            return languages;
        }

        public static List<Models.LanguageVairant> GetAllDialects()
        {
            var languages = new List<Models.LanguageVairant>();

            Constants.DefaultLanguageVariants.ForEach(x =>
            {
                var name = LocalizationProvider.GetLocalizedString(x.LanguageVairantId);
                x.LanguageNameDescription = (name == x.LanguageVairantId) ? x.LanguageNameDescription : name;
                languages.Add(x);
            });
            return languages;
        }
        /// <summary>
        /// The result always starts with "?", so an empty collection gives "?". A key with several
        /// values repeats: a=1, a=2 and b="x y" give "?a=1&amp;a=2&amp;b=x%20y".
        /// </summary>
        public static string ToQueryString(NameValueCollection nvc)
        {
            var sb = new StringBuilder("?");
            var first = true;
            foreach (var key in nvc.AllKeys)
            {
                foreach (var value in nvc.GetValues(key))
                {
                    if (!first)
                    {
                        sb.Append("&");
                    }

                    sb.AppendFormat("{0}={1}", Uri.EscapeDataString(key), Uri.EscapeDataString(value));
                    first = false;
                }
            }

            return sb.ToString();
        }

        public static int GetScreenResolutionX()
        {
            return Windows.Win32.PInvoke.GetSystemMetrics(Windows.Win32.UI.WindowsAndMessaging.SYSTEM_METRICS_INDEX.SM_CXSCREEN);
        }

        public static int GetScreenResolutionY()
        {
            return Windows.Win32.PInvoke.GetSystemMetrics(Windows.Win32.UI.WindowsAndMessaging.SYSTEM_METRICS_INDEX.SM_CYSCREEN);
        }


        /// <summary>
        /// Uses case-sensitive Equals, unlike IsSupportedApp, so names that differ only in case do
        /// not match here.
        /// </summary>
        public static bool AppShowsForUserEnhancementHint(string appName)
        {
            return Constants.EnhanceUserExperienceLinks.Any(e=> e.ProcessName.Equals(appName));
        }

        public static Models.EnhanceUserExperienceLinks GetEnhanceUserExperienceLinksPerApp(string appName)
        {
            return Constants.EnhanceUserExperienceLinks.FirstOrDefault(e => e.ProcessName.Equals(appName));
        }

        /// <summary>
        /// Takes ProcessorId from the first Win32_Processor entry. Any exception, such as one from
        /// no entries or a null value, returns the fixed string "unknown-user".
        /// </summary>
        public static string GetProcessorId()
        {
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor");
                var processors = searcher.Get();

                return processors.Cast<ManagementObject>().First()["ProcessorId"].ToString();
            }
            catch
            {
                return "unknown-user";
            }
        }

        /// <summary>
        /// Overwrites any earlier restart.bat in the temp folder and runs it in a hidden cmd window
        /// without waiting for it to finish.
        /// </summary>
        public static void RestartApplicationViaUrl()
        {
            // The two-second timeout delays the moment explorer.exe opens the protocol URL, which
            // gives the current process time to exit first.
            var cmdCommad = $"timeout /t 2 && explorer.exe {Constants.LtProtocol}://{Constants.ForcedRestartRoute}";
            var batchFilePath = Path.Combine(Path.GetTempPath(), "restart.bat");
            File.WriteAllText(batchFilePath, cmdCommad);

            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd.exe",
                Arguments = $"/C \"{batchFilePath}\"",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });
        }


        /// <summary>
        /// Yields a four-part version string, or an empty string when the entry assembly has no
        /// version.
        /// </summary>
        public static string? GetCurrentVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version?.ToString() ?? string.Empty;
        }

        public static List<T> AddIfNotExists<T>(this List<T> list, T value)
        {
            if (!list.Contains(value))
                list.Add(value);
            return list;
        }
        

        #region Check Installed Apps

        /// <summary>
        /// Scans both the 64-bit and the Wow6432Node uninstall keys under HKLM. Any DisplayName
        /// containing appName, ignoring case, counts as a match.
        /// </summary>
        private static bool IsAppInRegistery(string appName)
        {
            string[] registryKeys = {
            @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
            @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
        };

            foreach (var keyPath in registryKeys)
            {
                using var key = Registry.LocalMachine.OpenSubKey(keyPath);

                if (key == null) continue;
                // Subkeys are opened lazily as the loop advances, and the using block disposes
                // each one.
                var subKeys = key.GetSubKeyNames().Select(keyName =>
                {
                    return key.OpenSubKey(keyName);
                });
                foreach (var subKey in subKeys)
                {
                    using (subKey)
                    {
                        var displayName = subKey.GetValue("DisplayName") as string;
                        if (!string.IsNullOrEmpty(displayName) && displayName.IndexOf(appName, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Searches the full text output of Get-Package for appName, ignoring case.
        /// </summary>
        private static bool IsPackageInstalled(string appName)
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = @"Get-Package | Select-Object -Property Name",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            process.Start();
            // Reading all output before WaitForExit keeps the child process from blocking on a
            // full output pipe.
            var standardOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return standardOutput.IndexOf(appName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsAppxPackageInstalled(string appName)
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell",
                    Arguments = @"Get-AppxPackage | Select-Object -Property Name",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            process.Start();
            var standardOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return standardOutput.IndexOf(appName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The checks short-circuit, so each PowerShell query starts only when the checks before it
        /// found nothing.
        /// </summary>
        public static bool IsAppInstalled(string appName)
        {
            return IsAppInRegistery(appName) || IsPackageInstalled(appName) || IsAppxPackageInstalled(appName);
        }
        #region events and delegates
        public delegate void GoToEditor();
        public delegate void EnhanceUserExperienceEvent(string appName);
        public delegate void AppNavigation(string url);
        public delegate void OpenWebEditorWithParameter(string text, bool isHtml);
        public delegate void UpToDateEvent(bool upToDate);
        #endregion
        #endregion

    }
}
