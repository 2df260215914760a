/*
 * Starts the panel only after Initialize finds the settings file. A named mutex keeps a second
 * panel for the same bundle from opening, a splash image stays up while startServer runs, and
 * stopServer runs once the form closes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace bbcpanel {
	static class Program {
		[STAThread]
		static void Main(){
			if(!WebGateway.Initialize()){
				MessageBox.Show("Unable to locate " + WebGateway.basePath + "\\conf\\phpbrowserbox.ini","File Not Found");
				return;
			}
			WebGateway.enforceAdminPrivileges();
			bool firstPanel;
			using(new Mutex(true, WebGateway.muteLockName, out firstPanel)){
				if(!firstPanel){
					MessageBox.Show("The control panel is already running","Already Running");
					return;
				}
				Application.EnableVisualStyles();
				Form splash = new Form();
				string splashPath = WebGateway.getSplashScreen();
				if(splashPath != null){
					splash.BackgroundImage = Image.FromStream(File.OpenRead(splashPath));
					splash.ClientSize = splash.BackgroundImage.Size;
					splash.FormBorderStyle = FormBorderStyle.None;
					splash.StartPosition = FormStartPosition.CenterScreen;
					splash.Show();
					// Paints the splash before the blocking startServer call.
					Application.DoEvents();
				}
				WebGateway.startServer();
				splash.Close();
				Application.Run(new Form1());
				WebGateway.stopServer();
			}
		}
	}
}
