/*
 * Settings window for automatic database updates that reads the auto-update flag, update URL and
 * version from dat/config.ini and writes the flag and URL back on save. When the file exists, the
 * constructor fills the radio buttons and URL box from it. Otherwise it defaults to automatic
 * update with an empty URL and version. The two overridden button handlers either save and close
 * or just close.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Torbetor
{
    /// <summary>
    /// Function:更新设置界面代码，这里仅适合自动升级DB文件的情况，默认配置文件的文件目录不应该随便改动
    /// </summary>
    public class AutoUpdateDB : BaseUpdate
    {
        private Torbetor.Update.OperateINI m_RWINI;//iniWR类，对config.ini文件进行读写
        private bool m_bAutoUpdate;//是否自动更新，0：否，1：是
        private string m_strUpdateURL;
        private string m_strVersion;
        private string m_strDownINIPath;
        
        public AutoUpdateDB()
        {
            this.InitializeComponent();//初始化控件
            this.spFindUpdate.Visibility = Visibility.Collapsed;//控件-查找更新面板-隐藏
            this.spNote.Visibility = Visibility.Collapsed;//控件-备注信息-隐藏
            this.m_strDownINIPath = "";
            this.Title = "Update Set";//标题栏信息-升级
            string configFullPath = System.Windows.Forms.Application.StartupPath + "./dat/" + "config.ini";//配置文件路径
            this.m_RWINI = new Torbetor.Update.OperateINI(configFullPath);
            if (this.m_RWINI.ExistINIFile())
            {
                string s = this.m_RWINI.IniReadValue("auto", "update");
                // A missing, empty or "1" value means automatic and "0" means manual. Any other
                // value leaves the radio buttons as the markup sets them and the flag at false.
                if (((s == null) || (s == "")) || (s == "1"))
                {
                    this.m_bAutoUpdate = true;
                    this.radAuto.IsChecked = new bool?(true);
                }
                else if (s == "0")
                {
                    this.m_bAutoUpdate = false;
                    this.radAuto.IsChecked = new bool?(false);
                    this.radManual.IsChecked = new bool?(true);
                }
                // The URL box is only filled when the file holds a non-empty URL.
                s = this.m_RWINI.IniReadValue("url", "updateurl");
                if ((s == null) || (s == ""))
                {
                    this.m_strUpdateURL = "";
                }
                else
                {
                    this.m_strUpdateURL = s;
                    this.tboxUpdateURL.Text = this.m_strUpdateURL;
                }
                // The version is read into a field here, but saving does not write it back.
                s = this.m_RWINI.IniReadValue("ver", "version");
                if ((s == null) || (s == ""))
                {
                    this.m_strVersion = "";
                }
                else
                {
                    this.m_strVersion = s;
                }
            }
            else
            {
                this.m_bAutoUpdate = true;
                this.radAuto.IsChecked = new bool?(true);
                this.m_strUpdateURL = "";
                this.tboxUpdateURL.Text = "";
                this.m_strVersion = "";
            }
        }

        public override void butFunction_Click(object sender, RoutedEventArgs e)//按钮-保存设置
        {
            this.m_bAutoUpdate = this.radAuto.IsChecked.Value;
            this.m_strUpdateURL = this.tboxUpdateURL.Text.Trim().ToString();
            // Convert.ToInt32 on the flag writes "1" for automatic and "0" for manual, the same
            // values the constructor reads.
            this.m_RWINI.IniWriteValue("auto", "update", Convert.ToInt32(this.m_bAutoUpdate).ToString());
            this.m_RWINI.IniWriteValue("url", "updateurl", this.m_strUpdateURL);
            this.Close();//关闭该界面
        }

        public override void butCancel_Click(object sender, RoutedEventArgs e)//按钮-取消
        {
            this.Close();//关闭该界面
        }
    }
}
