/*
 * Shows a small topmost status window that installs or uninstalls a Windows service as the
 * command-line switches direct, then closes itself. AppMain runs synchronously on the UI thread
 * from the Shown handler, and each service step calls SetStatus to repaint the label before it
 * blocks. Install stops and deletes any existing service of that name, then creates and starts it;
 * uninstall only stops and deletes. Any exception ends in an error box, after which userCloseOK
 * lets the form's own Close pass the closing guard.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.ServiceProcess;

using zaldatix.RalviRio.Common.IO;

namespace zaldatix.RalviRio.ServiceInstaller
{
	public class ServiceInstallerForm : System.Windows.Forms.Form
	{
        #region Designer Generated Code
		
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblStatus;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.lblStatus = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 9F);
			this.lblStatus.Location = new System.Drawing.Point(0, 0);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(248, 38);
			this.lblStatus.TabIndex = 0;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ServiceInstallerForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(248, 38);
			this.ControlBox = false;
			this.Controls.Add(this.lblStatus);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ServiceInstallerForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Shown += new System.EventHandler(this.ServiceInstallerForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ServiceInstallerForm_FormClosing);
			this.ResumeLayout(false);

		}
		#endregion

        #endregion

        public ServiceInstallerForm()
		{
			InitializeComponent();
		}

        /// <summary>
        /// Chains to the parameterless constructor so the controls exist before parsing;
        /// userCloseOK starts false so the window cannot be closed while work runs.
        /// </summary>
        public ServiceInstallerForm(string[] args_)
            : this()
        {
            args = new CommandLineArguments(args_);
            userCloseOK = false;
        }

	    private CommandLineArguments args;
	    private bool userCloseOK;

        private void ServiceInstallerForm_Shown(object sender, EventArgs e)
        {
            // Paints the window before AppMain blocks the message loop, so the form does not
            // appear blank.
            this.Refresh();

            try
            {
                AppMain();
            }
            catch(Exception ex)
            {
                // Shows the full exception text, then falls through so the form still closes.
                MessageBox.Show(this, ex.ToString(), "Service Installer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            userCloseOK = true;
            this.Close();
        }

        private void ServiceInstallerForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Form.Close called from code also reports UserClosing, which is why the Shown handler
            // sets userCloseOK before calling Close.
            if (e.CloseReason == CloseReason.UserClosing && !userCloseOK)
                e.Cancel = true;
        }

        private void SetStatus(string text)
        {
            this.lblStatus.Text = text;
            // Forces a repaint because the message loop does not run during the blocking service
            // calls; Mono maps and paints the window only from pending messages.
            this.Refresh();
            Application.DoEvents();
        }

        private void AppMain()
        {
            // install is checked first, so if both switches are given only install runs; with
            // neither, nothing is done and the form closes.
            if(args.ArgumentSpecified("install"))
            {
                var serviceName = this.args.RequireArgument("name");
                var serviceDisplayName = this.args.RequireArgument("displayname");
                var servicePath = this.args.RequireArgument("path");
                // A value such as "A,B" becomes two entries in the dependency list passed to
                // ServiceCreate.
                var serviceDependencies = this.args.RequireArgument("dependencies").Split(',');

                if (this.ServiceExists(serviceName))
                {
                    this.ServiceStop(serviceName);
                    this.ServiceDelete(serviceName);
                }

                this.ServiceCreate(serviceName, serviceDisplayName, servicePath, serviceDependencies);
                this.ServiceStart(serviceName);
            }
            else if (args.ArgumentSpecified("uninstall"))
            {
                var serviceName = this.args.RequireArgument("name");
                
                if (this.ServiceExists(serviceName))
                {
                    ServiceStop(serviceName);
                    ServiceDelete(serviceName);
                }
            }
        }

        private bool ServiceExists(string serviceName)
        {
            SetStatus(null);

            try
            {
                // Constructing the controller does not contact the service manager; reading Status
                // does, and it throws InvalidOperationException when no service has this name.
                using (var serviceController = new ServiceController(serviceName, "."))
                {
                    var status = serviceController.Status;
                }
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private void ServiceStop(string serviceName)
        {
            SetStatus(SR.ServiceStop);

            using (ServiceController serviceController = new ServiceController(serviceName, "."))
            {
                switch (serviceController.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return;
                    // A service already stopping is not sent Stop again; it is only waited on.
                    case ServiceControllerStatus.StopPending:
                        break;
                    default:
                        serviceController.Stop();
                        break;
                }

                // A timeout here throws TimeoutException, which is not caught locally and reaches
                // the Shown handler's error box.
                serviceController.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
        }

        private void ServiceStart(string serviceName)
        {
            SetStatus(SR.ServiceStart);

            using (ServiceController serviceController = new ServiceController(serviceName, "."))
            {
                switch (serviceController.Status)
                {
                    case ServiceControllerStatus.Running:
                        return;
                    case ServiceControllerStatus.StartPending:
                        break;
                    default:
                        serviceController.Start();
                        break;
                }

                try
                {
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
                catch(System.ServiceProcess.TimeoutException)
                {
                    string text;

                    // With the default of 0, a missing or unreadable SP value picks the
                    // not-installed message; SP=1 picks the installed one.
                    if (DetermineDotNet20ServicePack(0) == 0)
                        text = SR.ServiceStartFailedDotNetSP1NotInstalled(serviceName);
                    else
                        text = SR.ServiceStartFailedDotNetSP1Installed(serviceName);

                    // Only reports the timeout; the method then returns normally, so AppMain
                    // finishes without an exception.
                    MessageBox.Show(this, text, "Service Installer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void ServiceCreate(string serviceName, string serviceDisplayName, string servicePath, string[] serviceDependencies)
        {
            SetStatus(SR.ServiceCreate);
            // A false result becomes an exception that skips ServiceStart.
            if (!Win32.CreateServiceHelper(serviceName, serviceDisplayName, servicePath, serviceDependencies))
                throw new Exception("Setup is unable to create the service " + serviceName);
        }

        private void ServiceDelete(string serviceName)
        {
            SetStatus(SR.ServiceDelete);
            // Throwing here keeps install from attempting ServiceCreate after a failed delete.
            if (!Win32.DeleteServiceHelper(serviceName))
                throw new Exception("Setup is unable to remove the service " + serviceName);
        }

        /// <summary>
        /// Returns the SP value under the registry key when it is an int; returns defaultValue if
        /// the key or value is absent, not an int, or any error occurs.
        /// </summary>
        private static int DetermineDotNet20ServicePack(int defaultValue)
        {
            try
            {
                using (Microsoft.Win32.RegistryKey netKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v2.0.50727"))
                {
                    if (netKey != null)
                    {
                        var valueObject = netKey.GetValue("SP", null);
                        if (valueObject is int)
                        {
                            return (int)valueObject;
                        }
                    }
                }

                return defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }
    }
}
