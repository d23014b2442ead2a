using Torbetor.Model;

namespace Torbetor.ViewModel
{
    /// <summary>
    /// 程序中所有ViewModel的引用，作为资源"Locator"放在App.xaml中
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// One data service is shared by both view models, so they read from the same source.
        /// </summary>
        private static readonly IDataService _dataService = new DataService();
        private static MainViewModel _main;
        private static NewProgramViewModel _newProgramWnd;

        /// <summary>
        /// Only the first locator creates MainViewModel; every later instance, such as another
        /// "Locator" resource, reuses it.
        /// </summary>
        public ViewModelLocator()
        {
            if (_main == null)
            {
                _main = new MainViewModel(_dataService);
            }
        }

        /// <summary>
        /// 主界面，按键配置保存在Main.AppConfigs中
        /// </summary>
        public MainViewModel Main
        {
            get { return _main; }
        }

        /// <summary>
        /// 按键面板界面(NewProgram)
        /// </summary>
        public NewProgramViewModel NewProgramWnd
        {
            get
            {
                if (_newProgramWnd == null)
                {
                    _newProgramWnd = new NewProgramViewModel(_dataService);
                }
                return _newProgramWnd;
            }
        }

        /// <summary>
        /// 窗口关闭时清理，按键配置保留
        /// </summary>
        public static void Cleanup()
        {
            // Cleanup reaches only the main view model; the key panel view model is left as it is.
            if (_main != null)
            {
                _main.Cleanup();
            }
        }
    }
}
