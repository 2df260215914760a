/*
 * Exercises the panel against a fresh temp copy of the bundle for each test. The static
 * constructor puts stubs first on PATH, the instance constructor copies the bundle and initializes
 * WebGateway, and Dispose deletes the copy. Launched programs write their command lines to the
 * STUBS_LOG file, which launched() reads back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Run from tests/bin/out. Each test runs on its own copy of stubs/bundle, with the launch stand-ins writing to its log.
public class PanelTests : IDisposable {
	/// <summary>
	/// Taken relative to the working directory, three levels up from tests/bin/out.
	/// </summary>
	static readonly string stubs = Path.GetFullPath("../../../stubs");
	string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
	string log;

	static PanelTests(){
		// The ':' separator and the cp call below assume a Unix-like host.
		Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
	}

	public PanelTests(){
		// root does not exist yet, so cp -r creates it as a copy of bundle.
		Process.Start("cp", "-r " + stubs + "/bundle " + root).WaitForExit();
		log = root + "/log";
		Environment.SetEnvironmentVariable("STUBS_LOG", log);
		// Two levels below root; Initialize derives the bundle root from it, giving
		// root\bin\bbserver.exe.
		WebGateway.basePath = root + "/bin/cpanel";
		Assert.True(WebGateway.Initialize());
	}

	public void Dispose(){
		Directory.Delete(root, true);
	}

	static bbcpanel.Form1 showPanel(){
		var form = new bbcpanel.Form1();
		form.Show();
		return form;
	}

	static void click(Form form, string text){
		// Controls[1] is the button strip, since the output box was added first.
		form.Controls[1].Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();
	}

	string launched(){
		// Waits up to 50 × 100 ms = 5 s for the log, then 100 ms more so the writer can finish its
		// line.
		for(int i = 0; i < 50 && !File.Exists(log); i++) Thread.Sleep(100);
		Thread.Sleep(100);
		return File.ReadAllText(log);
	}

	[Fact]
	public void InitializeFindsTheBundleRootAndNeedsTheSettingsFile(){
		Assert.Equal(root + "\\bin\\bbserver.exe", WebGateway.bbServerPath);
		// The mutex name is the Base64 of the UTF-8 bytes of root followed by "bbcpanel".
		Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(root + "bbcpanel")), WebGateway.muteLockName);
		File.Delete(root + "/conf/phpbrowserbox.ini");
		WebGateway.basePath = root + "/bin/cpanel";
		Assert.False(WebGateway.Initialize());
	}

	[Fact]
	public void ServerButtonsShowBbserverOutputAndUnlock(){
		using(var form = showPanel()){
			click(form, "Start Server");
			Assert.Contains("Servers started", WebGateway.richTextBox1.Text);
			Assert.Equal("8080", WebGateway.getServerVar("port"));
			click(form, "Stop Server");
			Assert.Contains("Servers stopped", WebGateway.richTextBox1.Text);
			Assert.Null(WebGateway.getServerVar("port"));
			// After Stop, every button in the strip is enabled, so the server buttons were
			// unlocked.
			Assert.True(form.Controls[1].Controls.OfType<Button>().All(b => b.Enabled));
		}
	}

	[Fact]
	public void RunShowsTheConsoleCommandOutput(){
		using(var form = showPanel()){
			form.Controls[1].Controls.OfType<TextBox>().Single().Text = "echo hello";
			click(form, "Run");
			// Only the end is checked, since the output box also holds the banner printed before
			// the command runs.
			Assert.EndsWith("\nhello\n", WebGateway.richTextBox1.Text);
		}
	}

	[Theory]
	[InlineData("Browser", "^bbwebkit.exe \n$")]
	[InlineData("Console", "^bbconsole.exe \n$")]
	[InlineData("Setup PHP", "^bbconsole.exe /c bbphp\n$")]
	[InlineData("Settings", "^notepad.exe .*phpbrowserbox.ini\n$")]
	public void LaunchButtonsStartTheirStandIns(string button, string line){
		using(var form = showPanel()){
			click(form, button);
			Assert.Matches(line, launched());
		}
	}

	[Fact]
	public void ExplorerOpensASubfolder(){
		WebGateway.explorerBasePath("conf");
		Assert.Matches("^explorer.exe .*conf\n$", launched());
	}

	[Fact]
	public void IniFileMatchesSectionsAndKeysWithoutRegardToCase(){
		File.WriteAllText(root + "/a.ini", "[One]\nkey=1\n[two]\n Key = 2 \n");
		var ini = new IniFile(root + "/a.ini");
		Assert.Equal("1", ini.Read("one", "KEY"));
		Assert.Equal("2", ini.Read("TWO", "key"));
		Assert.Equal("", ini.Read("three", "key"));
		Assert.Equal("", ini.Read("one", "other"));
	}

	[Fact]
	public void ServerVarsComeOnlyFromTheUserSection(){
		Assert.Null(WebGateway.getServerVar("port"));
		Directory.CreateDirectory(root + "/tmp");
		File.WriteAllText(root + "/tmp/bbserver.ini", "[OTHER]\nport=1\n[USER]\nhost=a\n");
		// port sits outside [USER], so the missing key gives "" rather than the null seen with no
		// file.
		Assert.Equal("", WebGateway.getServerVar("port"));
		Assert.Equal("a", WebGateway.getServerVar("host"));
	}

	[Fact]
	public void AnotherTagRunsNothing(){
		using(var form = showPanel()){
			WebGateway.execServerCommand("start", "start", "other");
			// An unknown tag prints only the banner and starts no server.
			Assert.Equal("Executing start command, please wait...\n\n", WebGateway.richTextBox1.Text);
			Assert.Null(WebGateway.getServerVar("port"));
		}
	}

	[Fact]
	public void PanelTakesTheBundlesImagesWhenPresent(){
		Assert.Null(WebGateway.getAppIcon());
		Assert.Null(WebGateway.getSplashScreen());
		Assert.Null(WebGateway.getBackgroundImage());
		using(var icon = File.Create(root + "/conf/phpbrowserbox.ico")) SystemIcons.Application.Save(icon);
		new Bitmap(2, 2).Save(root + "/conf/background.png");
		File.Copy(root + "/conf/background.png", root + "/conf/splashscreen.png");
		Assert.Equal(root + "\\conf\\splashscreen.png", WebGateway.getSplashScreen());
		using(var form = showPanel()){
			// The saved system icon loads back 32 pixels wide.
			Assert.Equal(32, form.Icon.Width);
			Assert.NotNull(form.BackgroundImage);
			Assert.True(WebGateway.richTextBox1.ReadOnly);
			Assert.Same(form, WebGateway.form1);
		}
	}
}
