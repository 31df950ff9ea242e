/*
 * Drives Form1 end to end through its private controls, reached by reflection, against the update
 * list at the configured address. The tests check when the Install button is enabled, the library
 * check message, fresh installs, in-place updates, and that a failed download leaves no key. xUnit
 * builds a new instance for each test, so each gets its own temporary folder, an emptied plugins
 * registry tree and captured console output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using BririviaAutomaticUpdatesFilter;
using Microsoft.Win32;
using Xunit;

namespace IxsaVik.Tests
{
    /// <summary>
    /// The jobs through a real Form1, against the update server's stand-in and with the Windows
    /// stand-ins loaded (run by "bash run.sh test"). Mono's registry lies in a temporary folder.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        static Form1Tests()
        {
            // Set in the static constructor so the registry location is in place before any
            // instance constructor or test touches Registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "BririviaPluginInstaller.Tests.registry"));
        }

        /// <summary>
        /// A random name per instance keeps tests from sharing install folders.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly StringWriter console = new StringWriter();

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            // The false argument keeps the first run, when the tree does not exist yet, from
            // throwing.
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\BririviaPlugins", false);
            // Console output is captured so the install tests can look for "Install complete".
            Console.SetOut(console);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static T Field<T>(object o, string name)
        {
            // Looks up a private instance field on the object's runtime type; a wrong name makes
            // GetField return null, and the call then throws NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Shows the form, clicks its button and closes the message box that the click shows, if
        /// any, so a failed library check ends the test instead of waiting; returns that box's text.
        /// Mono's message box keeps its text in msgbox_text.
        /// </summary>
        static string Click(Form1 form, string button)
        {
            string shown = null;
            form.Show();
            using (var timer = new Timer { Interval = 100 })
            {
                // PerformClick runs the handler synchronously, and a modal box pumps messages, so
                // this tick fires while the box is open. The last open form is the box; while only
                // Form1 is open, the tick does nothing. With several boxes, the last text wins.
                timer.Tick += delegate
                {
                    var box = Application.OpenForms[Application.OpenForms.Count - 1];
                    if (box is Form1) return;
                    shown = Field<string>(box, "msgbox_text");
                    box.Close();
                };
                timer.Start();
                Field<Button>(form, button).PerformClick();
            }
            // Null when the click showed no box.
            return shown;
        }

        static List<UpdateFuncs.UpdateEntry> Offered()
        {
            // Components come back in the dictionary's enumeration order, which the tests index as
            // 0, 1 and 2.
            return new List<UpdateFuncs.UpdateEntry>(UpdateFuncs.GetUpdateList().Values);
        }

        static void Register(UpdateFuncs.UpdateEntry entry, string version, string path)
        {
            // Writes the key layout that GetInstalledComponentInfo reads, without the default name
            // value.
            using (var key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\BririviaPlugins\\" + entry.IType + "\\" + entry.GUID.ToString("B")))
            {
                key.SetValue("Path", path);
                key.SetValue("Version", version);
            }
        }

        [Fact]
        public void Start_ListsTheOfferedComponents_InstallEnabledWhenOneIsMissingOrOld()
        {
            using (var form = new Form1())
            {
                Assert.Equal(3, Field<ListBox>(form, "PluginListbox").Items.Count);
                Assert.Equal(new[] { "Bririvia Overlay", "Sharpen-Filter 2", "Bririvia Update Service" },
                    Field<List<UpdateFuncs.UpdateEntry>>(form, "Plugins").ConvertAll(p => p.Name));
                Assert.True(Field<Button>(form, "cmd1Install").Enabled);
            }

            var offered = Offered();
            Register(offered[0], "9.0.0.0", dir);
            Register(offered[1], offered[1].Version.ToString(), dir);
            Register(offered[2], offered[2].Version.ToString(), dir);
            using (var form = new Form1())
                Assert.False(Field<Button>(form, "cmd1Install").Enabled);

            Register(offered[2], "0.1.0.0", dir);
            using (var form = new Form1())
                Assert.True(Field<Button>(form, "cmd1Install").Enabled);
        }

        [Fact]
        public void CheckLibs_WithTheStandInsLoaded_SaysTheLibrariesAreInstalled()
        {
            using (var form = new Form1())
                Assert.Equal("The D3DX9 managed libraries are properly installed.", Click(form, "cmdCheckDX"));
        }

        [Fact]
        public void Install_PutsEachComponentIntoItsOwnFolder_ThenNothingIsLeftToInstall()
        {
            using (var form = new Form1())
            {
                // Null means the click showed no message box, only the step-two controls.
                Assert.Null(Click(form, "cmd1Install"));
                var instdir = Field<Label>(form, "lbl2InstDir");
                Assert.True(Field<Button>(form, "cmd2Okay").Visible);
                Assert.EndsWith("BririviaPlugins", instdir.Text);

                instdir.Text = dir;
                Click(form, "cmd2Okay");
            }
            // Each component is expected in its own folder named after the component with spaces
            // and hyphens removed.
            Assert.True(File.Exists(Path.Combine(dir, "BririviaOverlay", "BririviaOverlay.ini")));
            Assert.True(File.Exists(Path.Combine(dir, "SharpenFilter2", "SharpenFilter2.dll")));
            Assert.True(File.Exists(Path.Combine(dir, "BririviaUpdateService", "BririviaUpdateService.dll")));
            Assert.Contains("Install complete", console.ToString());
            using (var form = new Form1())
                Assert.False(Field<Button>(form, "cmd1Install").Enabled);
        }

        [Fact]
        public void Update_UpdatesTheOldComponentInPlace_LeavesCurrentAndNewerAlone()
        {
            var offered = Offered();
            var old = Path.Combine(dir, "old");
            Register(offered[0], "1.0.0.0", old);
            Register(offered[1], offered[1].Version.ToString(), Path.Combine(dir, "current"));
            Register(offered[2], "9.0.0.0", Path.Combine(dir, "newer"));

            using (var form = new Form1())
                Click(form, "cmd1Install");

            Assert.True(File.Exists(Path.Combine(old, "BririviaOverlay.dll")));
            Assert.Equal(offered[0].Version, UpdateFuncs.GetInstalledComponentInfo(offered[0].GUID, offered[0].IType).CurrentVersion);
            Assert.Equal(new Version("9.0.0.0"), UpdateFuncs.GetInstalledComponentInfo(offered[2].GUID, offered[2].IType).CurrentVersion);
            // Only the old component's folder may exist, so nothing was downloaded into the
            // current or newer folders.
            Assert.Equal(new[] { "old" }, Array.ConvertAll(Directory.GetDirectories(dir), Path.GetFileName));
            Assert.Contains("Install complete", console.ToString());
        }

        [Fact]
        public void DoUpdate_FileTheServerLacks_ThrowsAndWritesNoKey()
        {
            var entry = Offered()[0];
            // The added name makes DownloadFile fail after the real files, which must throw before
            // any key is written.
            entry.Files.Add("missing.dll");

            Assert.Throws<WebException>(() => UpdateFuncs.DoUpdate(entry, dir));
            Assert.False(UpdateFuncs.GetInstalledComponentInfo(entry.GUID, entry.IType).Installed);
        }
    }
}
