/*
 * Lets the user enter an update URL and fetch the standard database on demand. The constructor
 * fills in the URL and stored version from dat/config.ini. The button downloads version.ini from
 * that URL into dat. When its [ver] version differs from the stored one, the button downloads
 * dat/stand_db.sdf over the local standard database and records the new version. The downloaded
 * version.ini is then deleted and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Torbetor.Update;
using System.Net;
using System.IO;

namespace Torbetor
{
    public class ManualUpdate : BaseUpdate
    {

        OperateINI m_RWINI;
        string m_strUpdateURL;
        string m_strVersion;
        string m_strDownINIPath;

        public ManualUpdate()
        {
            InitializeComponent();

            this.ModeStack.Visibility = Visibility.Collapsed;
            this.spFindUpdate.Visibility = Visibility.Collapsed;
            this.spNote.Visibility = Visibility.Collapsed;

            this.Title = "ManualUpdate";
            this.gpModeUrl.Header = "MaualUpdateURL";
            //open ini file
            m_strDownINIPath = "";

            m_RWINI = new OperateINI(System.Windows.Forms.Application.StartupPath+"./dat/config.ini");

            if (m_RWINI.ExistINIFile())
            {
                String strUpdateURL = m_RWINI.IniReadValue("url", "updateurl");

                if (strUpdateURL == null || strUpdateURL == "")
                {
                    m_strUpdateURL = "";
                }
                else
                {
                    m_strUpdateURL = strUpdateURL;
                    this.tboxUpdateURL.Text = this.m_strUpdateURL;
                }

                String strVer = m_RWINI.IniReadValue("ver", "version");
                if (strVer == null || strVer == "")
                {
                    m_strVersion = "";
                }
                else
                {
                    m_strVersion = strVer;
                }
            }
            else
            {
                m_strUpdateURL = "";
                this.tboxUpdateURL.Text = "";
                m_strVersion = "";
            }
        }

        public override void butFunction_Click(object sender, RoutedEventArgs e)
        {
            // The typed URL is used for this run only and is not written back to config.ini.
            m_strUpdateURL = this.tboxUpdateURL.Text.Trim();

            WebClient wc = new WebClient();
            string StrDownload = "version.ini";
            string strDown = System.Windows.Forms.Application.StartupPath+"./dat/" + StrDownload;
            m_strDownINIPath = strDown;

            OperateINI iniVersion = new OperateINI(strDown);
            // Any earlier copy is removed first, so the ExistINIFile check below reflects only
            // this download. A failed download leaves no file, and no database is fetched.
            File.Delete(strDown);

            if (m_strUpdateURL != null && m_strUpdateURL != "")
            {
                try
                {
                    wc.DownloadFile(new Uri(m_strUpdateURL + "/" + StrDownload), strDown);
                }
                catch (Exception)
                {
                    CopyFailed error = new CopyFailed("Please check wether the update database url is correct","");
                    error.ShowDialog();
                }
            }
            else
            {
                CopyFailed error = new CopyFailed("Please check wether the update database url is correct","");
                error.ShowDialog();
            }

            if (iniVersion.ExistINIFile())
            {
                string strVersion = iniVersion.IniReadValue("ver", "version");
                // Any mismatch counts as an update, not only a higher version.
                if (strVersion != null && strVersion != "" && m_strVersion.CompareTo(strVersion) != 0)
                {
                    string strStdDbName = System.Windows.Forms.Application.StartupPath + Common.ConstValue.StandSQLName;

                    try
                    {
                        wc.DownloadFile(new Uri(m_strUpdateURL + "/dat/stand_db.sdf"), strStdDbName);
                        // config.ini gets the new version only after the database download
                        // succeeds.
                        m_RWINI.IniWriteValue("ver", "version", strVersion);
                        MessageBox.Show("Database update successful");
                    }
                    catch
                    {
                        CopyFailed error = new CopyFailed("update dabase file failed,please contact with customer service","");
                        error.ShowDialog();
                    }
                    // The in-memory version is updated whether or not the database download
                    // succeeded.
                    m_strVersion = strVersion;
                }

                // Removing version.ini lets the next check start without an old copy.
                File.Delete(iniVersion.inipath);

            }
            this.Close();
        }

        public override void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
