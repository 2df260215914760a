/*
 * Static helpers for a desktop control panel. They find the install root, build paths to the
 * server, console and browser executables under its bin folder, and start those programs. Hidden
 * child processes have their standard output captured and returned. Initialize must run first,
 * because every path is built from basePath. initializeControls must run before execServerCommand,
 * which writes to the form and text box stored there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Security;
using System.Windows.Forms;
using System.Text;
using Microsoft.Win32;

public class WebGateway {
	/// <summary>
	/// Starts as the startup folder; Initialize climbs two levels each time it is called, so a
	/// second call would move it further up.
	/// </summary>
	public static string basePath = Application.StartupPath;
    public static string bbServerPath = "";
    public static string bbShellPath = "";
    public static string bbWebkitPath = "";
    public static string muteLockName;
    public static IniFile ini;
    public static bbcpanel.Form1 form1;
    public static System.Windows.Forms.RichTextBox richTextBox1;

    public static bool Initialize(){

        // Two GetDirectoryName calls strip two levels, e.g. "C:\box\bin\panel" becomes "C:\box",
        // giving bbServerPath "C:\box\bin\bbserver.exe".
        basePath = Path.GetDirectoryName(basePath); 
        basePath = Path.GetDirectoryName(basePath); 
        bbServerPath = basePath + "\\bin\\bbserver.exe";
        bbShellPath = basePath + "\\bin\\bbconsole.exe";
        bbWebkitPath = basePath + "\\bin\\bbwebkit\\bbwebkit.exe";
	// Root and "bbcpanel" are joined with no separator before encoding, so the name differs for
	// each install root.
	muteLockName = Base64Encode(basePath + "bbcpanel");
		setWorkingDirectory();
        string iniFilePath = basePath + "\\conf\\phpbrowserbox.ini";
        // When the config file is missing, ini stays null and the caller gets false.
        if(File.Exists(iniFilePath)){
            ini = new IniFile(iniFilePath);
            return true;
        }else{
            return false;
        }
    }

	public static void setWorkingDirectory(){
		// This is the executable's own folder, not basePath.
		Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
	}

	public static void initializeControls(bbcpanel.Form1 _form1,RichTextBox _richTextBox1){
		form1 = _form1;
		richTextBox1 = _richTextBox1;
	}
	
	
	/// <summary>
	/// Reads from the USER section of the server's tmp ini; returns null when that file does not
	/// exist.
	/// </summary>
	public static string getServerVar(string varName){
		string conf_path = basePath + "\\tmp\\bbserver.ini";
		string _value = null;
		if(File.Exists(conf_path)){
			IniFile _iniFile = new IniFile(conf_path);
			_value = _iniFile.Read("USER",varName);
		}
		return _value;
	}
	
	/// <summary>
	/// Like the splash and background getters below, returns the path only if the file exists,
	/// otherwise null.
	/// </summary>
	public static string getAppIcon(){
		string icon_path = basePath + "\\conf\\phpbrowserbox.ico";
		if(!File.Exists(icon_path)){
			return null;
		}else{
			return icon_path;
		}
	}
	
	public static string getSplashScreen(){
		string path = basePath + "\\conf\\splashscreen.png";
		if(!File.Exists(path)){
			return null;
		}else{
			return path;
		}
	}
	
	public static string getBackgroundImage(){
		string path = basePath + "\\conf\\background.png";
		if(!File.Exists(path)){
			return null;
		}else{
			return path;
		}
	}
	
	public static string Base64Encode(string plainText) {
		var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		return Convert.ToBase64String(plainTextBytes);
	}
	
    /// <summary>
    /// Checks for elevation by opening the HKLM Winlogon key for writing in the OS's native
    /// registry view. A SecurityException means the process is not elevated, so it exits with code
    /// 1. Any other error is shown and ignored.
    /// </summary>
    public static void enforceAdminPrivileges(){
		RegistryKey rk;
		string path = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\";
		
		try{
			if(Environment.Is64BitOperatingSystem){
				rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry64);
			}else{
				rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,RegistryView.Registry32);
			}
			using(rk){
				rk.OpenSubKey(path,true)?.Close();
			}
		}catch(SecurityException){
			MessageBox.Show("Please run as administrator");
			Environment.Exit(1);
		}catch(Exception E){
			MessageBox.Show(E.Message);
			return;
		}
		
    }

    /// <summary>
    /// Output is read to the end before WaitForExit, so a child that fills the pipe cannot block
    /// both processes. Only stdout is captured; the visible branch just omits CreateNoWindow.
    /// </summary>
    public static string startNewProcess(string command, string parameters, bool visible){
        string output = "";
        if(!visible){
            Process p = new Process();
            p.StartInfo.FileName = command;
            p.StartInfo.Arguments = parameters;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            StreamReader r = p.StandardOutput;
            output = r.ReadToEnd();
            r.Close();
            p.WaitForExit();
            p.Dispose();
        }else{
            using(Process p = new Process()){
                p.StartInfo.FileName = command;
                p.StartInfo.Arguments = parameters;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.Start();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }
        return output;
    }
    public static void startServer(){
        startNewProcess(bbServerPath, "start",false);
    }


  
    public static void setupPHP(){
		Process.Start(bbShellPath, "/c bbphp");

    }

    public static void stopServer(){
        startNewProcess(bbServerPath, "stop",false);
    }

	/// <summary>
	/// DoEvents paints the waiting message before the call blocks the UI thread. The finally block
	/// unlocks the buttons even when the launch throws.
	/// </summary>
	public static void execServerCommand(string command, string title, string tag){
		richTextBox1.Clear();
		richTextBox1.AppendText("Executing "+title+" command, please wait...\n\n");
        System.Windows.Forms.Application.DoEvents();
		try{
			form1.lockServerButtons();
			string output = "";
			// A tag other than "server" or "shell" runs nothing and appends empty output.
			if(tag == "server"){
				output = startNewProcess(bbServerPath, command ,false);
			}else if(tag == "shell"){
				// Console commands get "/c" prepended, as setupPHP does.
				output = startNewProcess(bbShellPath, "/c "+ command ,false);
			}
			Thread.Sleep(2000);
			richTextBox1.AppendText(output);
		}catch(Exception){
			MessageBox.Show("Failed to execute command "+command,"Command Execution Failure");
			richTextBox1.Clear();
		}finally{
			form1.unLockServerButtons();
		}
	}

    /// <summary>
    /// With the default empty folder, the path is basePath plus a trailing backslash.
    /// </summary>
    public static void explorerBasePath(string folder = ""){
        LaunchFolder(basePath + "\\" + folder);
    }

    public static void launchBrowser(){
        Process.Start(bbWebkitPath);
    }

    public static void launchConsole(){
        Process.Start(bbShellPath);
    }


    public static void BrowseUrl(string url){
        Process.Start(url);
    }

    public static void LaunchFolder(string path){
        if(Directory.Exists(path)){
            Process.Start("explorer.exe",path);
        }else{
            MessageBox.Show("Unable to locate " + path,"Directory Not Found");
        }
    }

    /// <summary>
    /// fileName is relative to basePath; a missing file shows a message instead of opening Notepad.
    /// </summary>
    public static void editFile(string fileName){
        string path = basePath + "\\" + fileName;
        if(File.Exists(path)){
            Process.Start("notepad.exe",path);
        }else{
            MessageBox.Show("Unable to locate " + path,"File Not Found");
        }
    }

}
