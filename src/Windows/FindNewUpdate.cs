/*
 * Checks a remote update service for new shared key sets and loads them into the local databases.
 * The constructor reads the auto-update flag, update URL, stored version and "never note" flag
 * from dat/config.ini. It then calls CheckNew, which sends the stored version to the URL and keeps
 * the reply text. If the reply is neither empty nor "UpToDate", the window either opens as a
 * dialog for the user to confirm, or, with never-note set, the shared database is emptied,
 * ParseNewDataBase inserts the reply's items and the database is reloaded without showing
 * anything. The confirm button runs the same clearing and parsing, then DownLoadUpdateFile fetches
 * the standard network database file.
 */
using System;
using System.Data.SQLite;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Torbetor.Model;
using Torbetor.Update;
using Torbetor.Common;

namespace Torbetor
{
    public class FindNewUpdate : BaseUpdate
    {
        /// <summary>
        /// Accessor for dat/config.ini, used to read the settings and to write back the version and
        /// the nevernote flag.
        /// </summary>
        OperateINI m_RWINI;

        /// <summary>
        /// Taken from [auto] update: "1" turns it on; "0", null or empty turn it off; any other
        /// value leaves the field's default of false.
        /// </summary>
        Boolean m_bAutoUpdate;
        string m_strUpdateURL;
        string m_strVersion;
        string m_strDownINIPath;
        /// <summary>
        /// When true, updates are applied without showing this dialog. It is stored as [note]
        /// nevernote, where null, empty or "0" mean false.
        /// </summary>
        bool m_bNeverNote;
        /// <summary>
        /// Result of CheckNew. When it is false, DownLoadUpdateFile only closes the window.
        /// </summary>
        bool m_bHasNewFile;
        /// <summary>
        /// Raw reply text from the update service, kept for ParseNewDataBase.
        /// </summary>
        string m_strNewDataBase = String.Empty;

        public FindNewUpdate()
        {
            InitializeComponent();

            this.ModeStack.Visibility = Visibility.Collapsed;
            this.spUpdateURL.Visibility = Visibility.Collapsed;
            this.Title = "Update Note";
            this.gpModeUrl.Header = "Update Note";
            m_bHasNewFile = false;
            m_strDownINIPath = "";

            m_RWINI = new OperateINI(System.Windows.Forms.Application.StartupPath+"./dat/config.ini");

            // Without config.ini the flags keep their defaults, so m_bAutoUpdate stays false and
            // the steps below close the window again.
            if ( m_RWINI.ExistINIFile() )
            {
                String strAutoUpdate = m_RWINI.IniReadValue("auto", "update");
                if ( "1" == strAutoUpdate )
                {
                    m_bAutoUpdate = true;
                }
                else if(strAutoUpdate == "0" || strAutoUpdate == null || strAutoUpdate == "") 
                {
                    m_bAutoUpdate = false;
                }

                String strUpdateURL = m_RWINI.IniReadValue("url", "updateurl");

                if (  strUpdateURL == null || strUpdateURL == "" )
                {
                    m_strUpdateURL = "";
                }
                else
                {
                    m_strUpdateURL = strUpdateURL;
                }

                String strVersion = m_RWINI.IniReadValue("ver", "version");
                if (strVersion == null || strVersion == "")
                {
                    m_strVersion = "";
                }
                else
                {
                    m_strVersion = strVersion;
                }

                String strNeverNote = m_RWINI.IniReadValue("note", "nevernote");
                if ( strNeverNote == null || strNeverNote == "" || strNeverNote.Trim() == "0" )
                {
                    m_bNeverNote = false;
                }
                else
                {
                    m_bNeverNote = true;
                }
            }
            else
            {
                CopyFailed error = new CopyFailed("Please check the configure,click menu Update->Update set","");
                error.ShowDialog();

                this.Close();
            }

            if ( !m_bAutoUpdate )
            {
                this.Close();
            }

            // With auto-update off, CheckNew returns false at once, so this also ends in Close.
            m_bHasNewFile = CheckNew();

            if( !m_bHasNewFile )
            {
                this.Close();
            }
            else
            {
                // The silent path runs the same clear, parse and reload sequence as the button,
                // but does not download the standard network database file.
                if ( m_bNeverNote )
                {
                    this.Hide();
                    DeleteAllDataInShared();

                    ParseNewDataBase();

                    App.m_Database.LoadFromDatabase();
                    this.Close();
                }
                else
                {
                    // Modal; the user's choice arrives through butFunction_Click or
                    // butCancel_Click.
                    this.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Downloads version.ini from the update URL into dat and compares its [ver] version with
        /// the stored one. A download failure or an empty URL shows an error and returns false.
        /// </summary>
        public Boolean CheckNewUpdateFile()
        {
            if (m_bAutoUpdate)
            {
                WebClient wc = new WebClient();
                string StrDownload = "version.ini";
                string strDown = System.Windows.Forms.Application.StartupPath+"./dat/" + StrDownload;
                m_strDownINIPath = strDown;

                OperateINI iniVersion = new OperateINI(strDown);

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
                        return false;
                    }
                }
                else
                {
                    CopyFailed error = new CopyFailed("Please check wether the update database url is correct","");
                    error.ShowDialog();
                    return false;
                }

                if ( iniVersion.ExistINIFile() )
                {
                    string strVersion = iniVersion.IniReadValue("ver", "version");
                    // CompareTo != 0 treats any mismatch as new, so a stored "1.2" against a
                    // remote "1.1" still returns true and replaces m_strVersion.
                    if ( strVersion != null && strVersion != "" && m_strVersion.CompareTo(strVersion) != 0 )
                    {
                        m_strVersion = strVersion;

                        return true;
                    }
                }
            }

            return false;
        }

        //check if there is new update file
        public Boolean CheckNew()
        {
            // Appends "?ver=" and the stored version to the update URL and downloads the reply as
            // text. It returns true only when config.ini still exists and the reply is neither
            // empty nor exactly "UpToDate". Network errors return false without a message, unlike
            // CheckNewUpdateFile.
            if ( m_bAutoUpdate )
            {
                WebClient wc = new WebClient();

                string strVersion = m_strVersion;
                string strNewUpdateInfo = String.Empty;

                if (m_strUpdateURL != null && m_strUpdateURL != "")
                {
                    try
                    {
                        strNewUpdateInfo = wc.DownloadString(new Uri(m_strUpdateURL + "?ver=" + strVersion));
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                if (m_RWINI.ExistINIFile() && "UpToDate" != strNewUpdateInfo && strNewUpdateInfo != null && String.Empty != strNewUpdateInfo)
                {
                    m_strNewDataBase = strNewUpdateInfo;
                    return true;
                }
            }

            return false;
        }

        public override void butFunction_Click(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 on the bool stores the checkbox as "1" or "0".
            m_bNeverNote = ckNote.IsChecked.Value;
            m_RWINI.IniWriteValue("note", "nevernote", Convert.ToInt32(m_bNeverNote).ToString());
            // The shared database is emptied before parsing, so the reply replaces the existing
            // shared items instead of adding to them.
            DeleteAllDataInShared();
            ParseNewDataBase();
            DownLoadUpdateFile();
        }

        /// <summary>
        /// Downloads dat/stand_net_db.sdf from the update URL over the local standard network
        /// database file, writes m_strVersion into config.ini and reloads the database.
        /// m_strVersion has already been taken from the reply by ParseNewDataBase. The window
        /// closes whether the download succeeds, fails or is skipped.
        /// </summary>
        public void DownLoadUpdateFile()
        {
            if (m_bHasNewFile)
            {
                WebClient wc = new WebClient();

                //download database file
                string strStdDbName = System.Windows.Forms.Application.StartupPath + Common.ConstValue.StandNetSQLName;
                
                try
                {
                    wc.DownloadFile(new Uri(m_strUpdateURL + "/dat/stand_net_db.sdf"), strStdDbName);
                    //change version of config.ini                   
                    m_RWINI.IniWriteValue("ver", "version", m_strVersion);
                    App.m_Database.LoadFromDatabase();

                     MessageBox.Show("Database update successful");
                }
                catch
                {
                    CopyFailed error = new CopyFailed("update dabase file failed,please contact with customer service","");
                    error.ShowDialog();
                }
            }
            this.Close();
        }

        /// <summary>
        /// The reply is split on CRLF and empty lines are dropped. The first line has the form
        /// "name=version". Each further line is one key set written as '&amp;'-separated key=value
        /// pairs.
        /// </summary>
        public void ParseNewDataBase()
        {
            if ( null == m_strNewDataBase || String.Empty == m_strNewDataBase || "UpToDate" == m_strNewDataBase )
            {
                return;
            }

            string[] seps = { "\r\n" };
            string[] strAllData = m_strNewDataBase.Split(seps, StringSplitOptions.RemoveEmptyEntries);
            string strVersionLine = strAllData[0];
            // The part after '=' becomes the new version, but only once every item line has been
            // handled.
            string[] strVersionPair = strVersionLine.Split('=');

            int nCount = strAllData.Length;
            //parse new file

            try
            {

                for (int i = 1; i < nCount; i++)
                {
                    if ( String.Empty != strAllData[i] && "" != strAllData[i] )
                    { 
                    string[] strItem = strAllData[i].Split('&');

                    int nLen = strItem.Length;
                    KeySetItem keySetOne = new KeySetItem();
                    Boolean bLocalMode = false ;
                    for (int j = 0; j < nLen; j++)
                    {
                        // Only the first '=' splits, so values may contain '='; for example
                        // "Brand=X&Code=A0=1" gives BrandName "X" and ControlCode "A0=1".
                        string[] strKeyValue = strItem[j].Split(new char[] { '=' }, 2);
                        // Pairs with no '=' or with an empty key are skipped.
                        if (String.Empty != strKeyValue[0] && "" != strKeyValue[0] && strKeyValue.Length > 1)
                        {
                            switch (strKeyValue[0])
                            {
                                case "ControlType":
                                    // "IR" and "RS-232" map directly; every other value becomes
                                    // DC12V.
                                    if (strKeyValue[1] == "IR")
                                    {
                                        keySetOne.CommProtal = ControlType.IR;
                                    }
                                    else if (strKeyValue[1] == "RS-232")
                                    {
                                        keySetOne.CommProtal = ControlType.RS232;
                                    }
                                    else
                                    {
                                        keySetOne.CommProtal = ControlType.DC12V;
                                    }
                                    break;
                                case "Device":
                                    keySetOne.DeviceType = strKeyValue[1];
                                    break;
                                case "Brand":
                                    keySetOne.BrandName = strKeyValue[1];
                                    break;
                                case "Model":
                                    keySetOne.ModelName = strKeyValue[1];
                                    break;
                                case "SerialConf":
                                    keySetOne.SerialPortCfg = strKeyValue[1];
                                    break;
                                case "Function":
                                    keySetOne.FunctionType = strKeyValue[1];
                                    break;
                                case "Code":
                                    keySetOne.ControlCode = strKeyValue[1];
                                    break;
                                case "UploadIp":
                                    keySetOne.UpLoadIP = strKeyValue[1];
                                    break;
                                case "UploadInfo":
                                    keySetOne.UpLoadInfo = strKeyValue[1];
                                    break;
                                case "Authentication":
                                    {
                                        // Authentication "3" also puts the item into the standard
                                        // network database. Any other value puts it only into the
                                        // shared one.
                                        if ("3" == strKeyValue[1])
                                        {
                                            bLocalMode = true;
                                        }
                                        else
                                        {
                                            bLocalMode = false;
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }

                    // Every parsed item is marked shared, user-defined and hex, whatever its line
                    // says.
                    keySetOne.IsShared = true;
                    keySetOne.IsUserDefined = true;
                    keySetOne.IsHEX = true;

                    App.m_Database.InsertKeySetItemToSharedDB(keySetOne,ConstValue.SharedSQLName);

                    // when the authentication value is 3, this key set is also added to stand_net_db
                    if (bLocalMode)
                    {
                        App.m_Database.InsertKeySetItemToSharedDB(keySetOne,ConstValue.StandNetSQLName);                    
                    }
                    }
                }
                // If the first line has no '=', indexing [1] throws here, after all the items have
                // already been inserted.
                m_strVersion = strVersionPair[1];
                m_RWINI.IniWriteValue("ver", "version", m_strVersion);
            }
            catch (Exception)
            {
                // An exception stops the loop. Items inserted before it stay, and the new version
                // is not written.
                CopyFailed error = new CopyFailed("update dabase file failed,please contact with customer service","");
                error.ShowDialog();
            }
        }

        //delete all data in shared db file
        public void DeleteAllDataInShared()
        {
            App.m_Database.DeleteAllDataSharedDB();
        }

        public override void butCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without saving the nevernote choice or touching any database.
            this.Close();
        }
    }
}
