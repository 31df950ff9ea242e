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
    /// The jobs through a real Form1, against the update server's stand-in (run by "bash run.sh
    /// test"). Mono's registry lies in a temporary folder.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        static Form1Tests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "BririviaPluginInstaller.Tests.registry"));
        }

        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly StringWriter console = new StringWriter();

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
            Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\BririviaPlugins", false);
            Console.SetOut(console);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static List<UpdateFuncs.UpdateEntry> Offered()
        {
            return new List<UpdateFuncs.UpdateEntry>(UpdateFuncs.GetUpdateList().Values);
        }

        static void Register(UpdateFuncs.UpdateEntry entry, string version, string path)
        {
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
        public void DoUpdate_FileTheServerLacks_ThrowsAndWritesNoKey()
        {
            var entry = Offered()[0];
            entry.Files.Add("missing.dll");

            Assert.Throws<WebException>(() => UpdateFuncs.DoUpdate(entry, dir));
            Assert.False(UpdateFuncs.GetInstalledComponentInfo(entry.GUID, entry.IType).Installed);
        }
    }
}
