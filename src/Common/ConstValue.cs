/*
 * Central static holder for the app: relative paths under ./dat for the configuration and database
 * files, a lookup of the shared view-model locator from application resources, and static
 * references to the main window, two other windows and a debug window.
 */
using System.Windows;
using Torbetor.ViewModel;



namespace Torbetor.Common
{
    public class ConstValue
    {
        /// <summary>
        /// 获取程序操作集合
        /// </summary>
        public static ViewModelLocator CurrentLocator
        {
            get
            {
                // Application.Current is only set inside a running WPF application; the as cast
                // gives null instead of throwing when the Locator resource is not a
                // ViewModelLocator.
                return Application.Current.Resources["Locator"] as ViewModelLocator;
            }
        }

        /// <summary>
        /// 程序配置文件
        /// </summary>
        public const string AppConfigName = "./dat/Torbetor.ksf";

        /// <summary>
        /// 程序用户数据库
        /// </summary>
        public const string UserSQLName = "./dat/user_db.db3";
        /// <summary>
        /// 标准编码库
        /// </summary>
        public const string StandSQLName = "./dat/stand_db.db3";

        public const string SharedSQLName = "./dat/share_db.db3";

        public const string StandNetSQLName = "./dat/stand_net_db.db3";

        /// <summary>
        /// 当前页面句柄
        /// </summary>
        public static MainWindow g_mainWnd = null;

        public static ProgramKeySet g_programWnd = null;

        public static NewProgram g_newProgramWnd = null;

        /// <summary>
        /// The debug window is built when the class's static fields are first initialized, so that
        /// first use must happen on a thread able to create WPF windows.
        /// </summary>
        public static DebugWindow WndDebug = new DebugWindow();
    }
}
