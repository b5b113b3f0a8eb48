/*
 * Drives the installer form end to end with Application.Run, as the program does, and checks the
 * service files under a temporary SCM_DIR folder that each test gets fresh. Run closes every
 * dialog and records its caption with the step shown at that moment, so an empty list means the
 * work finished without a dialog. Parallel runs are off because all tests share the one SCM_DIR
 * variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using zaldatix.RalviRio.Common.IO;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zaldatix.RalviRio.ServiceInstaller.Tests
{
    public class ServiceInstallerTests : IDisposable
    {
        /// <summary>
        /// A random name per test instance; the folder is not created here, so a test can check
        /// that a failed install left none.
        /// </summary>
        private readonly string scm = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string program = typeof(ServiceInstallerTests).Assembly.Location;

        public ServiceInstallerTests()
        {
            Environment.SetEnvironmentVariable("SCM_DIR", this.scm);
        }

        public void Dispose()
        {
            if (Directory.Exists(this.scm))
                Directory.Delete(this.scm, true);
        }

        // Runs the form as Program does, closing each dialog; returns "caption: step shown then" for each.
        private List<string> Run(params string[] args)
        {
            var dialogs = new List<string>();
            var form = new ServiceInstallerForm(args);
            var working = false;
            // Each step shown comes while the work runs, when the window must refuse to close.
            form.Controls[0].TextChanged += delegate { working = true; form.Close(); working = false; };
            // A close during work is recorded once, unless another handler already cancelled it,
            // and is then cancelled so the form stays up.
            form.FormClosing += (sender, e) =>
            {
                if (working && !e.Cancel)
                    dialogs.Add("closed while working");
                e.Cancel |= working;
            };
            // A Windows Forms timer ticks on the UI thread, also inside a modal dialog's message
            // loop, so it can find and close dialogs every 100 ms.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // ToList copies OpenForms first, since closing a dialog changes that
                    // collection.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        dialogs.Add(dialog.Text + ": " + form.Controls[0].Text);
                        dialog.Close();
                    }
                };
                timer.Start();
                // Blocks until the form closes; the dialogs list is complete only then.
                Application.Run(form);
            }
            return dialogs;
        }

        private string[] Service(string name)
        {
            return File.ReadAllLines(Path.Combine(this.scm, name));
        }

        [Fact]
        public void InstallCreatesAndStartsTheService()
        {
            Assert.Empty(Run("/install", "/name:demo", "/displayname:Demo Service", "/path:" + this.program, "/dependencies:Tcpip,Dhcp"));
            Assert.Equal(new[] { "Demo Service", this.program, "Tcpip,Dhcp", "Running" }, Service("demo"));
        }

        [Fact]
        public void InstallReplacesAServiceOfTheSameName()
        {
            Run("/install", "/name:demo", "/displayname:Demo", "/path:" + this.program, "/dependencies:");
            var other = typeof(ServiceInstallerForm).Assembly.Location;
            // A second install under the same name shows no dialog and leaves only the new
            // settings.
            Assert.Empty(Run("/install", "/name:demo", "/displayname:Demo Two", "/path:" + other, "/dependencies:Tcpip"));
            Assert.Equal(new[] { "Demo Two", other, "Tcpip", "Running" }, Service("demo"));
        }

        [Fact]
        public void UninstallDeletesTheServiceAndSkipsAnUnknownOne()
        {
            Run("/install", "/name:demo", "/displayname:Demo", "/path:" + this.program, "/dependencies:");
            Assert.Empty(Run("/uninstall", "/name:demo"));
            Assert.False(File.Exists(Path.Combine(this.scm, "demo")));
            Assert.Empty(Run("/uninstall", "/name:demo"));
        }

        [Fact]
        public void AFailureShowsOneDialogAndStopsTheWork()
        {
            // Without /path the dialog comes before any step text is set, and no service folder is
            // created.
            Assert.Equal(new[] { "Service Installer: " }, Run("/install", "/name:demo", "/displayname:Demo", "/dependencies:"));
            Assert.False(Directory.Exists(this.scm));
            Assert.Equal(new[] { "Service Installer: Creating service..." },
                Run("/install", "/name:a/b", "/displayname:Demo", "/path:" + this.program, "/dependencies:"));
        }

        [Fact]
        public void AStartThatTimesOutShowsTheAdviceAndSetupFinishes()
        {
            // The program path does not exist, so the service never reports Running, the start
            // wait times out and the dialog shows at the starting step.
            Assert.Equal(new[] { "Service Installer: Starting service..." },
                Run("/install", "/name:demo", "/displayname:Demo", "/path:" + this.scm + "/missing", "/dependencies:"));
            Assert.Equal("StartPending", Service("demo")[3]);
        }

        [Fact]
        public void CommandLineRules()
        {
            // Upper-case /INSTALL matches install, and an empty /dependencies: value is returned
            // as an empty string rather than treated as missing.
            var args = new CommandLineArguments(new[] { "/INSTALL", @"/path:C:\Program Files\App\app.exe", "/dependencies:" });
            Assert.True(args.ArgumentSpecified("install"));
            Assert.Equal(@"C:\Program Files\App\app.exe", args.RequireArgument("Path"));
            Assert.Equal("", args.RequireArgument("dependencies"));
            Assert.Contains("/name", Assert.ThrowsAny<Exception>(() => args.RequireArgument("name")).Message);
        }

        [Fact]
        public void DeleteHelperFailsForAnUnknownName()
        {
            Assert.False(Win32.DeleteServiceHelper("demo"));
        }
    }
}
