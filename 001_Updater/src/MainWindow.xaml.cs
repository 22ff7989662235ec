/*
 * Applies a downloaded update shortly after the window opens, then closes the window. A timer
 * fires once after two seconds, copies the update folder named in the settings file over the
 * working directory, records the new version in the settings and shows the result. The timer is
 * then rearmed to close the window two seconds later. The settings object lives in a field that
 * loading replaces and saving writes back, so it must be loaded before it is edited and saved.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.VisualBasic.FileIO;
using System.Xml.Serialization;

namespace Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One timer serves both steps, with its Tick handler swapped rather than a second timer
        /// created.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// Relative path, resolved against the current working directory, as the update folder is.
        /// </summary>
        string sysParametersPath = @"System\SysParameters.iws";
        clsSysParameters sysParams = new clsSysParameters();
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            timer.Tick += timer_TickRunUpdate;
            timer.Start();
        }

        void timer_TickRunUpdate(object sender, EventArgs e)
        {
            // Stopped so that no further tick runs the update again.
            timer.Stop();
            if (ReplaceUpdateFiles())
            {
                // Reads the field, which ReplaceUpdateFiles has already set to the version just
                // applied.
                tbxUpdate.Text = "Update To Version " + sysParams.CurrentUpdateVersionNumber + "  Finished";
            }
            else
            {
                tbxUpdate.Text = "Update Error!!!";
            }
            updateProgress.Visibility = Visibility.Hidden;
            // After the swap, the next tick, two seconds later, closes the window instead of
            // running the update again.
            timer.Tick -= timer_TickRunUpdate;
            timer.Tick += timer_TickClose;
            timer.Start();
        }

        void timer_TickClose(object sender, EventArgs e)
        {
            this.Close();
        }

        public bool ReplaceUpdateFiles()
        {
            try
            {
                string updateDirPath = @"System\Update\";
                // Loading also puts this same object into the sysParams field, so the edits below
                // are what SaveSysParameters writes.
                clsSysParameters sysParams = OpenSysParametersFromFile();
                string updateVersionNumber = sysParams.ReadeyDownloadedUpdateVersionNumber;
                string curDirPath = Directory.GetCurrentDirectory() + @"\";
                // Copies, for example, System\Update\5 into the working directory and overwrites
                // files with the same names; an exception here, in loading or in saving returns
                // false.
                FileSystem.CopyDirectory(curDirPath + updateDirPath + updateVersionNumber, curDirPath, true);
                sysParams.CurrentUpdateVersionNumber = sysParams.ReadeyDownloadedUpdateVersionNumber;
                sysParams.CurrentUpdateVersionDate = DateTime.Now;
                sysParams.ReadeyDownloadedUpdateVersionNumber = "0";
                SaveSysParameters();
            }
            catch (Exception ex)
            {
                List<string> errors = new List<string>();
                foreach (var msg in ex.Data.Values)
                {
                    errors.Add(msg.ToString());
                }
                return false;
            }
            return true;
        }

        public clsSysParameters OpenSysParametersFromFile()
        {
            XmlSerializer ser = new XmlSerializer(sysParams.GetType());
            using (FileStream stream = new FileStream(sysParametersPath, FileMode.Open, FileAccess.Read))
            {
                sysParams = (clsSysParameters)ser.Deserialize(stream);
            }
            return sysParams;
        }

        public void SaveSysParameters()
        {
            XmlSerializer ser = new XmlSerializer(sysParams.GetType());
            // The settings are written to a temporary file first and replace the old file only
            // once fully written, so a failed write leaves the old settings file whole.
            string tempPath = sysParametersPath + ".tmp";
            using (FileStream stream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(stream, sysParams);
            }
            // No backup copy is kept, since the backup name is null.
            File.Replace(tempPath, sysParametersPath, null);
        }
    }

    /// <summary>
    /// Settings stored as XML; the updater changes only the three version fields and writes the
    /// others back as loaded.
    /// </summary>
    public class clsSysParameters
    {
        public string CurrentUpdateVersionNumber { get; set; }
        public DateTime CurrentUpdateVersionDate { get; set; }
        public string ReadeyDownloadedUpdateVersionNumber { get; set; }
        public bool ForceNT { get; set; }
        public string lang { get; set; }
        public float minMainProfileLength { get; set; }
        public float minMainProfileAngle { get; set; }
        public float minMainProfileArcRadius { get; set; }
        public float minGlassSize { get; set; }
    }

}
