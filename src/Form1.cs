/*
 * Builds the control panel window: a read-only output box filling the window under a top strip of
 * buttons and a command box, with each button handing its work to WebGateway. The constructor
 * loads an optional icon and background from paths WebGateway gives, or skips them on null, and
 * wires each handler through addButton. It ends by passing the form and the output box to
 * WebGateway.initializeControls. lockServerButtons and unLockServerButtons switch Start, Stop and
 * Run together.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace bbcpanel {
	public class Form1 : Form {
		Button startButton, stopButton, runButton;
		TextBox commandBox = new TextBox();
		FlowLayoutPanel buttons = new FlowLayoutPanel();

		public Form1(){
			Text = "Control Panel";
			ClientSize = new Size(640, 400);
			string iconPath = WebGateway.getAppIcon();
			if(iconPath != null){
				Icon = new Icon(iconPath);
			}
			string backgroundPath = WebGateway.getBackgroundImage();
			if(backgroundPath != null){
				BackgroundImage = Image.FromStream(File.OpenRead(backgroundPath));
			}
			RichTextBox output = new RichTextBox();
			output.ReadOnly = true;
			output.Dock = DockStyle.Fill;
			Controls.Add(output);
			buttons.Dock = DockStyle.Top;
			buttons.AutoSize = true;
			buttons.BackColor = Color.Transparent;
			// Added after the Fill output box so the strip docks to the top first and the output
			// takes what is left; tests find the strip as Controls[1].
			Controls.Add(buttons);
			startButton = addButton("Start Server", (s, e) => WebGateway.execServerCommand("start", "start", "server"));
			stopButton = addButton("Stop Server", (s, e) => WebGateway.execServerCommand("stop", "stop", "server"));
			commandBox.Width = 200;
			buttons.Controls.Add(commandBox);
			// The text is read when the button is clicked, not when the handler is built, so Run
			// always sends the box's current contents with the "shell" tag.
			runButton = addButton("Run", (s, e) => WebGateway.execServerCommand(commandBox.Text, commandBox.Text, "shell"));
			addButton("Browser", (s, e) => WebGateway.launchBrowser());
			addButton("Console", (s, e) => WebGateway.launchConsole());
			addButton("Setup PHP", (s, e) => WebGateway.setupPHP());
			addButton("Explore", (s, e) => WebGateway.explorerBasePath());
			// The path is relative; the tests show it opens the bundle's conf\phpbrowserbox.ini in
			// notepad.exe.
			addButton("Settings", (s, e) => WebGateway.editFile("conf\\phpbrowserbox.ini"));
			addButton("Open in System Browser", (s, e) => openInSystemBrowser());
			WebGateway.initializeControls(this, output);
		}

		Button addButton(string text, EventHandler click){
			Button button = new Button();
			button.Text = text;
			button.AutoSize = true;
			button.Click += click;
			buttons.Controls.Add(button);
			return button;
		}

		void openInSystemBrowser(){
			string port = WebGateway.getServerVar("port");
			// getServerVar gives null when no server state is recorded, as after Stop Server, and
			// that is taken as a stopped server.
			if(port == null){
				MessageBox.Show("The server is not running, please start it first","Server Not Running");
			}else{
				WebGateway.BrowseUrl("http://localhost:" + port + "/");
			}
		}

		public void lockServerButtons(){
			startButton.Enabled = stopButton.Enabled = runButton.Enabled = false;
		}

		public void unLockServerButtons(){
			startButton.Enabled = stopButton.Enabled = runButton.Enabled = true;
		}
	}
}
