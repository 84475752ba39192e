/*
 * Updates the installed application from a zip archive, driven by one command-line argument of
 * four "Name,Value" fields joined by '|'. On load the fields fill the shared settings, then the
 * form either installs an archive already in the temp folder or downloads it there first with the
 * shared WebClient. After the user agrees, a worker thread extracts the archive while the UI
 * thread pumps messages. Then the listed processes are stopped, the extracted files are copied
 * over the startup folder and Update.exe is run to completion. Every step reports through
 * ActivityLog, which updates the form and appends to a daily log file.
 */
#region using
using System;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using System.Data.OleDb;
using ICSharpCode.SharpZipLib.Zip;


#endregion

namespace AutoUpdate
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Holds the download and its extracted files; ends with a separator so file names can be
        /// appended directly.
        /// </summary>
        string TempFolderPath = Application.StartupPath + "\\Temp\\";
        /// <summary>
        /// Shared by ApplyUpdates and cmdStartWebcafe_Click, and disposed when the form closes.
        /// </summary>
        Process p = new Process();
        WebClient wc = new WebClient();

        bool UseDownloadedVersion;
        string DownloadPath;
        string VersionNo;
        /// <summary>
        /// Base folder for the log files; ActivityLog reads it, so log writes before the fields are
        /// parsed use a path built from an unset value.
        /// </summary>
        static string AppdataPath;
        Thread NewThread;
        /// <summary>
        /// Written by the extraction thread and read by the UI thread only after that thread has
        /// ended.
        /// </summary>
        static Boolean ExtractSuccess;
        public frmMain()
        {
            InitializeComponent();
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            #region commandline check
            // Element 0 is the program's own path, so at least two elements means one real
            // argument was passed.
            bool blnIsCommandLine = System.Environment.GetCommandLineArgs().Length >= 2;

            if (blnIsCommandLine == false)
            {
                MessageBox.Show("Invalid program execution.. Quitting..");
                Application.Exit();
                return;
            }
            #endregion 

            #region temp folder create

            if (Directory.Exists(TempFolderPath) == false)
                Directory.CreateDirectory(TempFolderPath);

            #endregion 

            #region Receive, Process and validate received values

            ProcessReceivedData(System.Environment.GetCommandLineArgs()[1].Split('|')[0]);
            ProcessReceivedData(System.Environment.GetCommandLineArgs()[1].Split('|')[1]);
            ProcessReceivedData(System.Environment.GetCommandLineArgs()[1].Split('|')[2]);
            ProcessReceivedData(System.Environment.GetCommandLineArgs()[1].Split('|')[3]);
            
            #endregion

            #region connect to database

            if (Program.OpenThisDatabase() == false)
                ActivityLog("Autoupdate - frmMain_Load - Database connection failed..");
            #endregion
            
            #region download update
            // True means the archive should already be in the temp folder; if it is missing,
            // AskNInstallUpdates falls back to downloading it.
            if (UseDownloadedVersion == true)
            {
                ActivityLog("Installing downloaded version..");
                AskNInstallUpdates();
            }
            else
            {
                ActivityLog("Starting download..");
                StartDownload();
            }
            #endregion 
         }

        /// <summary>
        /// Splits one field at commas and keeps only the first two parts, so a value that contains
        /// a comma is cut short and a field with no comma throws. Unknown names are ignored.
        /// </summary>
        void ProcessReceivedData(string strData)
        {
            string strVar, strValue;
            strVar = strData.Split(',')[0];
            strValue = strData.Split(',')[1];
            
            switch (strVar)
            { 
                case "AppDataPath":
                    AppdataPath = strValue;
                    break;
                case "DownloadPath":
                    DownloadPath = strValue;
                    break;
                case "VersionNo":
                    VersionNo = strValue;
                    break;
                case "UseDownloadedVersion":
                    // Convert.ToBoolean accepts "true"/"false" in any case and throws on anything
                    // else.
                    UseDownloadedVersion = Convert.ToBoolean(strValue);
                    break;
                case "DBPass":
                    Program.DBPass = strValue;
                    break;
             }
        }

        void StartDownload()
        {
            // Removes any earlier download or extracted files recursively; the folder must already
            // exist, which the load step ensures.
            Directory.Delete(TempFolderPath, true);
            PBDownload.Visible = true;
            if (!Directory.Exists(TempFolderPath))
                Directory.CreateDirectory(TempFolderPath);

            // Returns at once; the download continues in the background and finishes in Completed.
            DownloadFile(DownloadPath, TempFolderPath + "WebcafeUpdate.zip");
            cmdCancel.Text = "Cancel";
            ActivityLog("Status : Download started..");
        }

        private void DownloadFile(string UpdateURL, string LocalFile)
        {
            try
            {
                wc.Credentials = CredentialCache.DefaultCredentials;
                wc.Headers.Add(HttpRequestHeader.UserAgent, "Webcafe Update Application");
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                // The WebClient reports back through the two handlers attached just above.
                wc.DownloadFileAsync(new Uri(UpdateURL), LocalFile);                
            }
            catch (Exception oErr)
            {
                ActivityLog("Error in DownloadFile - " + oErr.Message);
            }
        }

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            lblStatus.Text = "Status : Downloading .. " + e.ProgressPercentage + " % .  This may take few minutes.";
            // ProgressPercentage runs 0 to 100, which matches the progress bar's default range.
            PBDownload.Value = e.ProgressPercentage;
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            if ((e.Error == null))
            {
                PBDownload.Visible = false;
                lblStatus.Text = "Status : Download complete..";
                ActivityLog(lblStatus.Text);
                // Stores the version just downloaded in the database setting DownloadedVersion.
                Program.FireCommand("Update GenericSetup set FieldValue=? where FieldName='DownloadedVersion'", new OleDbParameter("@FieldValue", VersionNo));
                AskNInstallUpdates();
            }
            else
            {
                ActivityLog("Error..");
                cmdCancel.Text = "Close";
            }

        }

        void AskNInstallUpdates()
        {
            // The archive is deleted after a successful extraction, so its absence leads to a
            // fresh download rather than a second install.
            if (File.Exists(TempFolderPath + "WebcafeUpdate.zip"))
            {
                DialogResult ret = MessageBox.Show("Webcafe update is ready to install.. " + Environment.NewLine + " If you have Deep-Freez in client machines please disable it.. " + Environment.NewLine + " Do you want to continue? " + Environment.NewLine + "Click YES to start update now or NO to update later..", "Auto Update", MessageBoxButtons.YesNo);
                if (ret == DialogResult.Yes)
                {
                    ExtractDownloadedZipFile();                
                }
                else
                {
                    ActivityLog("Update install later..");
                    Application.Exit();
                }
            }
            else
            {
                ActivityLog("Update file not found..");
                StartDownload();
            }
        }

        void ExtractDownloadedZipFile()
        {
            try
            {
                // Extraction runs off the UI thread; the loop below keeps the form repainting and
                // responsive until the thread ends.
                NewThread = new Thread(ExtractZipThread);
                NewThread.Start();
                ActivityLog("Extracting update..");
                while (NewThread.IsAlive)
                {
                    Application.DoEvents();
                }

                // Stays false when extraction failed, and then nothing is copied.
                if (ExtractSuccess == true)
                {
                    ActivityLog("Update extracted..");
                    
                    // Keeps asking until no process named Webcafeserver remains (compared without
                    // regard to case) or the user cancels.
                    while (CheckWebcafeRunning() == true)
                    {
                        DialogResult ret = MessageBox.Show("Webcafeserver.exe found running. Please close the WebcafeServer and click on retry..", "Auto Update", MessageBoxButtons.RetryCancel);
                        if (ret == DialogResult.Cancel)
                        {
                            ActivityLog("User cancelled update..");
                            Application.Exit();
                            return;
                        }
                    }

                    CopyAllFiles();
                }
            }
            catch (Exception oErr)
            {
                ActivityLog("Error - ExtractDownloadedZipFile - " + oErr.Message);
            }
        }

        private void ExtractZipThread()
        {
            try
            {
                FastZip oZipFile = new FastZip();
                // An empty filter extracts every entry into the temp folder.
                oZipFile.ExtractZip(TempFolderPath + "WebcafeUpdate.zip", TempFolderPath, "");
                File.Delete(TempFolderPath + "WebcafeUpdate.zip");
                ExtractSuccess = true;
            }
            catch (Exception oErr)
            {
                ExtractSuccess = false;
                // Invoke is needed because ActivityLog changes form controls and this method runs
                // on the worker thread.
                Invoke(new Action<string>(ActivityLog), "Error - ExtractZipThread - " + oErr.Message);
            }
        }

        void CopyAllFiles()
        {
            ActivityLog("Copying Update files..");
            // Only files directly inside the temp folder are found; files in subfolders of the
            // archive are not copied.
            string[] files = Directory.GetFiles(TempFolderPath, "*.*");
            // Processes are stopped before copying so their executables can be overwritten.
            KillAllWebcafeProcess();
            foreach (var item in files)
            {
                CopyThisFile(item, Application.StartupPath + "\\" + Path.GetFileName(item));
            }

            ActivityLog("Update files copied..Applying changes..");
            // Runs even when some copies failed; those failures only reveal the Apply Update
            // button.
            if (ApplyUpdates())
            {
                ActivityLog("Webcafe updates finished..");
                cmdCancel.Text = "Close";
                cmdStartWebcafe.Enabled = true;
            }
        }

        private void CopyThisFile(string file, string destfile)
        {
            try
            {
                // An existing AutoUpd.exe is first renamed with a timestamp and an ".uld" suffix,
                // so the new copy can take its name.
                if (Path.GetFileName(file) == "AutoUpd.exe")
                {
                    if (File.Exists(Application.StartupPath + "\\AutoUpd.exe"))
                        File.Move(Application.StartupPath + "\\AutoUpd.exe", Application.StartupPath + "\\AutoUpd.exe" + String.Format("{0:dd-MM-yyyy-HH-mm-ss}", DateTime.Now) + ".uld");
                }

                // Overwrites any existing file of the same name in the startup folder.
                File.Copy(file, destfile, true);                    
            }
            catch (Exception oErr)
            {
                ActivityLog("Error - CopyThisFile - " + file + " - " + oErr.Message);
                cmdApplyUpdate.Visible = true;
            }
        }

        bool ApplyUpdates()
        {
            try
            {
                p.StartInfo.RedirectStandardOutput = false;
                p.StartInfo.FileName = Application.StartupPath + "\\Update.exe";
                // Update.exe receives the database password as its only argument.
                p.StartInfo.Arguments = Program.DBPass;
                p.StartInfo.UseShellExecute = false;

                p.Start();
                // Polls once a second while pumping messages; the exit code is never checked, so
                // any exit counts as success.
                while (!p.HasExited)
                {
                    Thread.Sleep(1000);
                    Application.DoEvents();
                }

                return true;
            }
            catch (Exception oErr)
            {
                ActivityLog("Error - ApplyUpdates - " + oErr.Message);
                return false;
            }
        }

        void KillAllWebcafeProcess()
        {
            KillThisProcess("wscntfy.exe");
            KillThisProcess("WebcafeSupport.exe");
            KillThisProcess("Webcafeserver.exe");
            KillThisProcess("FTPServer.exe");
            KillThisProcess("PM.exe");
           
        }

        bool KillThisProcess(string ProcessName)
        {
            try
            {
                // GetProcessesByName expects a name without ".exe", so "PM.exe" is searched as
                // "PM".
                Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ProcessName));
                foreach (Process proc in processes)
                {
                    // An exception from any Kill ends the loop, so other processes of the same
                    // name may keep running.
                    proc.Kill();
                }

                return true;
            }
            catch (Exception oErr)
            {
                ActivityLog("Error - KillThisProcess - " + oErr.Message);
                return false;
            }
        }

        bool CheckWebcafeRunning()
        {
            Process[] pProcess = System.Diagnostics.Process.GetProcesses();

            foreach (Process pr in pProcess)
            {
                if (String.Compare(pr.ProcessName, "Webcafeserver", true) == 0) 
                {
                    return true;
                }                                
            }

            return false;            
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            // Also reached with Escape, since the designer makes this button the form's cancel
            // button.
            Application.Exit();
        }

        private void cmdStartWebcafe_Click(object sender, EventArgs e)
        {
            try
            { 
                p.StartInfo.FileName = Application.StartupPath + "\\WebcafeServer.exe";
                p.Start();
                // The form exits right after starting the server, without waiting for it.
                Application.Exit();
            }
            catch (Exception oErr)
            {
                ActivityLog("cmdStartWebcafe_Click - " + oErr.Message);
            }

        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                wc.Dispose();
                p.Dispose();
            }
            catch (Exception oErr)
            {
                ActivityLog("Error - frmMain_FormClosing - " + oErr.Message);
            }
        }

        /// <summary>
        /// Every status message goes to the label, the on-screen log and a file named AutpUpdateLog
        /// plus the day as dd-MM-yyyy and ".log" under the Log subfolder.
        /// </summary>
        public void ActivityLog(string strLog)
        {
            TextWriter tw = null;
            
            try
            {
                lblStatus.Text = strLog;
                strLog = "[" + DateTime.Now + "] - " +  strLog; 

                txtLog.Text = txtLog.Text + strLog + Environment.NewLine;
                // Appends to the day's file; StreamWriter does not create the Log folder, so a
                // missing folder ends in the error dialog below.
                tw = new StreamWriter(AppdataPath + @"\Log\" + "AutpUpdateLog" + String.Format("{0:dd-MM-yyyy}", DateTime.Now) + ".log", true);             
                tw.WriteLine(strLog);
                tw.Close();
            }
            catch (Exception oErr)
            {
                MessageBox.Show("Error in ActivityLog - " + oErr.Message);
            }
            finally
            {
                // Repeating Close here covers exceptions thrown after the writer was opened;
                // calling it a second time has no effect.
                if (tw != null)
                    tw.Close();
               
            }
        }
    }

}
