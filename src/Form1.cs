/*
 * Shows each offered plugin next to its installed state, then installs or updates the plugins. The
 * constructor fetches the update list and pairs each entry with its installed info in two parallel
 * lists, whose indexes match the listbox rows. It also sets needsinstall and needsupdate, which
 * decide whether Install is enabled. When anything is missing, Install first checks the runtime
 * prerequisites, then switches the window to a directory-picking screen, and Okay runs
 * BeginUpdating. When everything is already installed, Install runs BeginUpdating directly.
 * BeginUpdating opens a console and writes its progress and the library's log messages there.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.IO;
using System.Runtime.InteropServices;

namespace IxsaVik
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Returns an int product state for the given product code, which GetDX compares against
        /// eMsiProductState.
        /// </summary>
        [DllImport("msi.dll")]
        private static extern int MsiQueryProductState(string szProduct);

        [DllImport("kernel32")]
        private static extern bool AllocConsole();

        /// <summary>
        /// A subset of Windows Installer product states; GetDX treats only INSTALLSTATE_DEFAULT (5)
        /// as installed.
        /// </summary>
        enum eMsiProductState
        {
            INSTALLSTATE_INVALIDARG = -2,
            INSTALLSTATE_UNKNOWN = -1,
            INSTALLSTATE_ADVERTISED = 1,
            INSTALLSTATE_ABSENT = 2,
            INSTALLSTATE_DEFAULT = 5
        }

        /// <summary>
        /// Plugins and InstalledInfo are parallel lists: index i in each describes the same
        /// component and is also listbox row i, so they must always be appended together.
        /// </summary>
        List<BririviaAutomaticUpdatesFilter.UpdateFuncs.UpdateEntry> Plugins = new List<BririviaAutomaticUpdatesFilter.UpdateFuncs.UpdateEntry>();
        List<BririviaAutomaticUpdatesFilter.UpdateFuncs.InstalledComponentInfo> InstalledInfo = new List<BririviaAutomaticUpdatesFilter.UpdateFuncs.InstalledComponentInfo>();

        /// <summary>
        /// needsinstall is set when any component is absent; needsupdate is set when any is absent
        /// or older. needsinstall alone decides whether Install goes through the directory screen.
        /// </summary>
        bool needsupdate = false;
        bool needsinstall = false;

        private ListBox PluginListbox;
        private Button cmd1Install;
        private Button cmd2Okay;
        private Label lbl2Message;
        private Label lbl2InstDir;
        private Button btn2ChangeDir;
        private Button cmdCheckDX;

        public Form1()
        {
            InitializeComponent();

            // The owner-draw handlers find a row's data by its index in the parallel lists.
            PluginListbox = new ListBox();
            PluginListbox.Location = new Point(12, 12);
            PluginListbox.Size = new Size(400, 280);
            PluginListbox.DrawMode = DrawMode.OwnerDrawVariable;
            PluginListbox.MeasureItem += new MeasureItemEventHandler(PluginListbox_MeasureItem);
            PluginListbox.DrawItem += new DrawItemEventHandler(PluginListbox_DrawItem);
            this.Controls.Add(PluginListbox);

            var uplist = BririviaAutomaticUpdatesFilter.UpdateFuncs.GetUpdateList();
            foreach (var z in uplist)
            {
                var entry = z.Value;
                var installedinfo = BririviaAutomaticUpdatesFilter.UpdateFuncs.GetInstalledComponentInfo(z.Value.GUID, z.Value.IType);
                Plugins.Add(entry);
                InstalledInfo.Add(installedinfo);
                // The item value is only a placeholder; drawing uses nothing but the row index.
                PluginListbox.Items.Add(0);

                if (!installedinfo.Installed)
                {
                    needsinstall = true;
                    needsupdate = true;
                }
                else
                {
                    // A CompareTo result below zero means the installed version is older, e.g.
                    // installed 1.2 against offered 1.3 gives a negative result.
                    if (installedinfo.CurrentVersion.CompareTo(entry.Version) < 0)
                        needsupdate = true;
                }
            }

            // Otherwise Install stays disabled, as set in the designer, because everything is
            // current.
            if (needsinstall || needsupdate)
                cmd1Install.Enabled = true;
        }

        private void PluginListbox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 has no matching entry in the lists, so it is skipped.
            if (e.Index == -1) return;

            DrawPluginEntry(Plugins[e.Index], InstalledInfo[e.Index], e);
        }

        private void PluginListbox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            if (e.Index == -1) return;

            MeasurePluginEntry(Plugins[e.Index], e);
        }

        private void DrawPluginEntry(BririviaAutomaticUpdatesFilter.UpdateFuncs.UpdateEntry entry, BririviaAutomaticUpdatesFilter.UpdateFuncs.InstalledComponentInfo instinfo, DrawItemEventArgs e)
        {
            // The background is painted first so the text drawn afterwards sits on top of it.
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                e.Graphics.FillRectangle(Brushes.CornflowerBlue, e.Bounds);
            else
                e.Graphics.FillRectangle(Brushes.White, e.Bounds);

            // Offsets in pixels from the row's left edge of the column dividers; the status text
            // starts at c1+2, the offered version at c3+2 and the installed version at c4+2.
            int c1 = 160;
            int c2 = 200;
            int c3 = 240;
            int c4 = 310;

            e.Graphics.DrawRectangle(Pens.Gainsboro, e.Bounds);
            e.Graphics.DrawLine(Pens.Gainsboro, e.Bounds.X + c1, e.Bounds.Y, e.Bounds.X + c1, e.Bounds.Bottom);
            e.Graphics.DrawLine(Pens.Gainsboro, e.Bounds.X + c2, e.Bounds.Y, e.Bounds.X + c2, e.Bounds.Bottom);
            e.Graphics.DrawLine(Pens.Gainsboro, e.Bounds.X + c3, e.Bounds.Y, e.Bounds.X + c3, e.Bounds.Bottom);
            e.Graphics.DrawLine(Pens.Gainsboro, e.Bounds.X + c4, e.Bounds.Y, e.Bounds.X + c4, e.Bounds.Bottom);

            e.Graphics.DrawString(entry.Name, this.Font, Brushes.Black, e.Bounds.X, e.Bounds.Y);

            if (instinfo.Installed)
            {
                // An installed version lower than the offered one shows Old, a higher one Beta and
                // an equal one Current; a component that isn't installed shows NONE.
                int i = instinfo.CurrentVersion.CompareTo(entry.Version);
                if (i < 0)
                    e.Graphics.DrawString("Old", this.Font, Brushes.Black, e.Bounds.X + c1 + 2, e.Bounds.Y);
                if (i > 0)
                    e.Graphics.DrawString("Beta", this.Font, Brushes.Black, e.Bounds.X + c1 + 2, e.Bounds.Y);
                if (i == 0)
                    e.Graphics.DrawString("Current", this.Font, Brushes.Black, e.Bounds.X + c1 + 2, e.Bounds.Y);
            }
            else
                e.Graphics.DrawString("NONE", this.Font, Brushes.Black, e.Bounds.X + c1 + 2, e.Bounds.Y);

            e.Graphics.DrawString(entry.Version.ToString(), this.Font, Brushes.Black, e.Bounds.X + c3 + 2, e.Bounds.Y);

            if (instinfo.Installed)
                e.Graphics.DrawString(instinfo.CurrentVersion.ToString(), this.Font, Brushes.Black, e.Bounds.X + c4 + 2, e.Bounds.Y);
            else
                e.Graphics.DrawString("[Not installed]", this.Font, Brushes.Black, e.Bounds.X + c4 + 2, e.Bounds.Y);

            e.DrawFocusRectangle();
        }

        private void MeasurePluginEntry(BririviaAutomaticUpdatesFilter.UpdateFuncs.UpdateEntry entry, MeasureItemEventArgs e)
        {
        }

        /// <summary>
        /// Replaces the install directory shown on the label, which BeginUpdating later reads as
        /// the base path; cancelling keeps the default.
        /// </summary>
        private void btn2ChangeDir_Click(object sender, EventArgs e)
        {
            var d = new FolderBrowserDialog();
            d.ShowNewFolderButton = true;
            if (d.ShowDialog() == DialogResult.OK)
                lbl2InstDir.Text = d.SelectedPath;
        }

        private void cmd2Okay_Click(object sender, EventArgs e)
        {
            BeginUpdating();
        }

        /// <summary>
        /// Returns true only when the three managed DirectX assemblies load at their exact versions
        /// and the product query reports the runtime as installed. On each failure it shows a
        /// message, opens a download page and returns false.
        /// </summary>
        private bool GetDX()
        {
            //check DX
            bool dxinstalled = true;
            try
            {
                // ReflectionOnlyLoad throws when no assembly with this exact identity is found,
                // and the catch turns that into dxinstalled = false. The assemblies are only
                // inspected, not loaded for execution.
                System.Reflection.Assembly.ReflectionOnlyLoad("Microsoft.DirectX, version=1.0.2902.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                System.Reflection.Assembly.ReflectionOnlyLoad("Microsoft.DirectX.Direct3D, version=1.0.2902.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                System.Reflection.Assembly.ReflectionOnlyLoad("Microsoft.DirectX.Direct3DX, version=1.0.2911.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
            }
            catch
            {
                dxinstalled = false;
            }

            if (!dxinstalled)
            {
                MessageBox.Show("The latest DX9 update is not installed. You must install it first.");
                System.Diagnostics.Process.Start("http://www.microsoft.com/downloads/details.aspx?FamilyID=FB73D860-5AF1-45E5-BAC0-9BC7A5254203&displaylang=en");
                return false;
            }
            else
            {
                bool InstalledVCRedist = true;
                try
                {
                    // Any state other than 5 counts as missing, such as absent (2), advertised (1)
                    // or unknown (-1); a call that throws is caught and also treated as missing.
                    int vcResult = MsiQueryProductState("{7299052B-02A4-4627-81F2-1818DA5D550D}");

                    if (vcResult != (int)eMsiProductState.INSTALLSTATE_DEFAULT)
                        InstalledVCRedist = false;
                }
                catch
                {
                    InstalledVCRedist = false;
                }

                if (!InstalledVCRedist)
                {
                    MessageBox.Show("You do not have the Visual C++ 2005 SP1 redistributable. You must install it first.");
                    System.Diagnostics.Process.Start("http://www.microsoft.com/downloads/details.aspx?FamilyID=200b2fd9-ae1a-4a14-984d-389c36f85647&displaylang=en");
                    return false;
                }

                return true;
            }
        }

        private void cmd1Install_Click(object sender, EventArgs e)
        {
            // Only fresh installs need a target directory and the prerequisite check; pure updates
            // reuse each component's existing InstallDirectory.
            if (needsinstall)
            {
                // If prerequisites are missing, it returns and leaves the list screen as it was.
                if (!GetDX()) return;

                PluginListbox.Visible = false;
                cmd1Install.Visible = false;
                cmd2Okay.Visible = true;
                lbl2InstDir.Visible = true;
                lbl2Message.Visible = true;
                btn2ChangeDir.Visible = true;
                cmdCheckDX.Visible = false;
                // Example: if ProgramFilesx86 returns C:\Program Files (x86), NT 6+ gets
                // C:\Games\BririviaPlugins and older systems get C:\Program Files
                // (x86)\BririviaPlugins.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6)
                    lbl2InstDir.Text = Path.Combine(Path.GetPathRoot(BririviaAutomaticUpdatesFilter.UpdateFuncs.ProgramFilesx86()), "Games\\BririviaPlugins");
                else
                    lbl2InstDir.Text = Path.Combine(BririviaAutomaticUpdatesFilter.UpdateFuncs.ProgramFilesx86(), "BririviaPlugins");
            }
            else
            {
                BeginUpdating();
            }
        }
        /// <summary>
        /// Hides the controls, then runs every install and update synchronously on the UI thread,
        /// writing progress to a newly allocated console.
        /// </summary>
        void BeginUpdating()
        {
            PluginListbox.Visible = false;
            cmd1Install.Visible = false;
            cmd2Okay.Visible = false;
            lbl2InstDir.Visible = false;
            lbl2Message.Visible = false;
            btn2ChangeDir.Visible = false;

            // A WinForms process starts without a console, and AllocConsole gives
            // Console.WriteLine a visible window.
            AllocConsole();
            // Routes library log messages to the console; the colour argument is ignored.
            BririviaAutomaticUpdatesFilter.UpdateFuncs.LogMessage += new BririviaAutomaticUpdatesFilter.UpdateFuncs.delStringColor(UpdateFuncs_LogMessage);

            // The base directory for new installs. On the update-only path every component is
            // already installed, so this value goes unused there.
            var dir = lbl2InstDir.Text;

            for (int i = 0; i < Plugins.Count; i++)
            {
                var entry = Plugins[i];
                var instinfo = InstalledInfo[i];

                if (!instinfo.Installed)
                {
                    // Each new component gets its own subdirectory, named after the component with
                    // non-alphanumeric characters removed.
                    var fulldir = Path.Combine(dir, GetDirectoryForComponentName(entry.Name));
                    Console.WriteLine();
                    Console.WriteLine("Selected " + entry.Name + " for install to " + fulldir);

                    // An error is reported for its own component, and the loop goes on to the next
                    // one.
                    try
                    {
                        BririviaAutomaticUpdatesFilter.UpdateFuncs.DoUpdate(entry, fulldir);
                    }
                    catch (Exception de)
                    {
                        Console.WriteLine("Error: " + de.Message);
                    }
                }
                else
                {
                    // Components that are up to date or newer are skipped without output.
                    if (instinfo.CurrentVersion.CompareTo(entry.Version) < 0)
                    {
                        Console.WriteLine();
                        Console.WriteLine("Selected " + entry.Name + " for update.");

                        try
                        {
                            BririviaAutomaticUpdatesFilter.UpdateFuncs.DoUpdate(entry, instinfo.InstallDirectory);
                        }
                        catch (Exception de)
                        {
                            Console.WriteLine("Error: " + de.Message);
                        }
                    }
                }
            }

            Console.WriteLine();
            Console.WriteLine("Install complete. You may close this program.");
        }
        /// <summary>
        /// Keeps only letters and digits, e.g. "My Plugin v2.0" becomes "MyPluginv20". A name with
        /// none yields an empty string, so Path.Combine returns the base directory itself.
        /// </summary>
        string GetDirectoryForComponentName(string n)
        {
            var chars = n.ToCharArray();
            List<char> outl = new List<char>();

            for (int i = 0; i < chars.Length; i++)
            {
                if (Char.IsLetterOrDigit(chars[i]))
                    outl.Add(chars[i]);
            }

            chars = new char[outl.Count];
            for (int i = 0; i < outl.Count; i++)
                chars[i] = outl[i];

            return new string(chars);
        }
        void UpdateFuncs_LogMessage(string msg, Color c)
        {
            Console.WriteLine(msg);
        }

        /// <summary>
        /// Runs the same prerequisite check on demand; on failure GetDX has already shown its own
        /// message.
        /// </summary>
        private void cmdCheckDX_Click(object sender, EventArgs e)
        {
            if (GetDX())
                MessageBox.Show("The D3DX9 managed libraries are properly installed.");
        }
    }
}
