/*
 * Holds the main window's bindable state and the commands behind its menu actions. Each property
 * setter ignores an unchanged value; otherwise it raises PropertyChanging, stores the value and
 * raises PropertyChanged under the matching name constant. The constructor fetches a title from
 * the injected IDataService and builds the commands. These open modal dialogs owned by the global
 * main window, load a key-settings file into the configuration, or copy a library database file
 * between a user-chosen path and the application folder. App.m_Database is reloaded after an
 * import or a manual update.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Torbetor.Model;
using Torbetor.Common;
using System.Windows.Controls;
using System.Windows.Forms;
using System.IO;

namespace Torbetor.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Injected data service; it is used once, in the constructor, to fetch the welcome title.
        /// </summary>
        private readonly IDataService _dataService;
        /// <summary>
        /// Name strings passed to the change events; each must equal its property's name exactly,
        /// or bound controls will not refresh.
        /// </summary>
        public const string AppConfigsPropertyName = "AppConfigs";
        public const string FirmWareVerAPropertyName = "FirmWareVerA";
        public const string FirmWareVerBPropertyName = "FirmWareVerB";
        public const string bIsMasterPropertyName = "bIsMaster";
        public const string bIsConnectComPropertyName = "bIsConnectCom";
        public const string bBackLightPropertyName = "bBackLight";

        /// <summary>
        /// Shared configuration that other windows edit through ConstValue.CurrentLocator.Main; it
        /// is created eagerly so it exists from construction on.
        /// </summary>
        TorbetorConfig _appConfigs = new TorbetorConfig();
        public TorbetorConfig AppConfigs
        {
            get
            {
                return _appConfigs;
            }
            set
            {
                // Reference comparison: assigning the same instance does nothing, while a
                // different instance raises both events even if its contents are equal.
                if (_appConfigs == value)
                {
                    return;
                }
                RaisePropertyChanging(AppConfigsPropertyName);
                _appConfigs = value;
                RaisePropertyChanged(AppConfigsPropertyName);
            }
        }

        /// <summary>
        /// Firmware version texts for display; they stay empty until something outside this class
        /// sets them.
        /// </summary>
        string _strFirmWareVerA = string.Empty;
        public string FirmWareVerA
        {
            get
            {
                return _strFirmWareVerA;
            }

            set
            {
                if (_strFirmWareVerA == value)
                {
                    return;
                }
                RaisePropertyChanging(FirmWareVerAPropertyName);
                _strFirmWareVerA = value;
                RaisePropertyChanged(FirmWareVerAPropertyName);
            }
        }
        string _strFirmWareVerB = string.Empty;
        public string FirmWareVerB
        {
            get
            {
                return _strFirmWareVerB;
            }

            set
            {
                if (_strFirmWareVerB == value)
                {
                    return;
                }
                RaisePropertyChanging(FirmWareVerBPropertyName);
                _strFirmWareVerB = value;
                RaisePropertyChanged(FirmWareVerBPropertyName);
            }
        }
        /// <summary>
        /// Starts true; CmdOpenOnLocal overwrites it from the loaded file's bIsMasterSaveLocal
        /// flag.
        /// </summary>
        bool _bIsMaster = true;
        public bool bIsMaster
        {
            get
            {
                return _bIsMaster;
            }

            set
            {
                if (_bIsMaster == value)
                {
                    return;
                }
                RaisePropertyChanging(bIsMasterPropertyName);
                _bIsMaster = value;
                RaisePropertyChanged(bIsMasterPropertyName);
            }
        }
        public const string WelcomeTitlePropertyName = "WelcomeTitle";

        /// <summary>
        /// Connection flag; it is false until set from outside this class, and only a real change
        /// raises the events.
        /// </summary>
        private bool _bIsConnectCom = false;
        public bool bIsConnectCom
        {
            get
            {
                return _bIsConnectCom;
            }

            set
            {
                if (_bIsConnectCom == value)
                    return;

                RaisePropertyChanging(bIsConnectComPropertyName);
                _bIsConnectCom = value;
                RaisePropertyChanged(bIsConnectComPropertyName);
            }
        }

        /// <summary>
        /// Starts true; nothing in this class changes it.
        /// </summary>
        bool _bBackLight = true;
        public bool bBackLight
        {
            get
            {
                return _bBackLight;
            }

            set
            {
                if (_bBackLight == value)
                {
                    return;
                }
                RaisePropertyChanging(bBackLightPropertyName);
                _bBackLight = value;
                RaisePropertyChanged(bBackLightPropertyName);
            }
        }

        /// <summary>
        /// Gets the WelcomeTitle property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        string _welcomeTitle = string.Empty;
        public string WelcomeTitle
        {
            get
            {
                return _welcomeTitle;
            }

            set
            {
                if (_welcomeTitle == value)
                {
                    return;
                }
                // Unlike the other setters, this one raises only PropertyChanged, with no
                // PropertyChanging before the store.
                _welcomeTitle = value;
                RaisePropertyChanged(WelcomeTitlePropertyName);
            }
        }

        /// <summary>
        /// Each command is assigned once in the constructor and cannot be replaced from outside the
        /// class.
        /// </summary>
        public RelayCommand CmdCreateNew
        {
            get;
            private set;
        }

        public RelayCommand CmdOpenOnLocal
        {
            get;
            private set;
        }

        public RelayCommand CmdOpenOnDevice
        {
            get;
            private set;
        }

        public RelayCommand CmdImportDB
        {
            get;
            private set;
        }

        public RelayCommand CmdExportDB
        {
            get;
            private set;
        }

        public RelayCommand UpDateDB
        {
            get;
            private set;
        }

        public RelayCommand UpDateSet
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel(IDataService dataService)
        {
            _dataService = dataService;
            // Whether the callback runs at once or later depends on the service; on error the
            // title simply stays empty.
            _dataService.GetData((item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }

                    WelcomeTitle = item.Title;
                });
            // The field initializer has already created the config at this point, so this branch
            // does not run during normal construction.
            if (null == _appConfigs)
            {
                _appConfigs = new TorbetorConfig();
            }

            CmdCreateNew = new RelayCommand(() =>
            {
                NewProgram newProgram = new NewProgram();
                // Owner is set only when the main window has registered itself in
                // ConstValue.g_mainWnd, which keeps the dialog above it; otherwise the dialog
                // opens unowned.
                if (null != ConstValue.g_mainWnd)
                {
                    newProgram.Owner = ConstValue.g_mainWnd;
                }
                // ShowDialog blocks the command until the dialog closes.
                newProgram.ShowDialog();
            });

            CmdOpenOnLocal = new RelayCommand(() =>
            {
                //打开文件
                using (OpenFileDialog oDialog = new OpenFileDialog())
                {
                    oDialog.Title = "Import Local Key Set";
                    oDialog.RestoreDirectory = true;
                    oDialog.Filter = "Key Settings File (*.ksf) | *.ksf";
                    oDialog.ValidateNames = true;
                    // CheckFileExists makes the dialog reject a typed name for a missing file, so
                    // only existing paths reach the deserializer.
                    oDialog.CheckFileExists = true;

                    if (oDialog.ShowDialog() == DialogResult.OK)
                    {
                        // Writes the backing field directly, so the AppConfigs setter and its
                        // change events are skipped; the loaded config replaces all earlier edits.
                        _appConfigs = BinarySerialize.DeSerialize<TorbetorConfig>(oDialog.FileName);
                        // Reads the flag back through the locator's Main instance, which is this
                        // object only if the locator hands out this view model. The editor then
                        // opens on the loaded data.
                        ConstValue.CurrentLocator.Main.bIsMaster =
                            ConstValue.CurrentLocator.Main.AppConfigs.bIsMasterSaveLocal;
                        NewProgram newProgram = new NewProgram();
                        if (null != ConstValue.g_mainWnd)
                        {
                            newProgram.Owner = ConstValue.g_mainWnd;
                        }
                        newProgram.ShowDialog();
                    }
                }
            });
            
            CmdOpenOnDevice = new RelayCommand(() =>
            {
                ReadFromDevice readFromDevice = new ReadFromDevice();
                if (null != ConstValue.g_mainWnd)
                {
                    readFromDevice.Owner = ConstValue.g_mainWnd;
                }
                readFromDevice.ShowDialog();
            });
  
            CmdImportDB = new RelayCommand(() =>
            {
                using (OpenFileDialog oDialog = new OpenFileDialog())
                {
                    oDialog.Title = "Import Code Library";
                    oDialog.RestoreDirectory = true;
                    oDialog.Filter = "Database File (*.db3) | *.db3";
                    oDialog.ValidateNames = true;
                    oDialog.CheckFileExists = true;

                    if (oDialog.ShowDialog() == DialogResult.OK)
                    {
                        // Asked after the file is picked, this dialog decides whether the file
                        // replaces the standard library or the user library; cancelling it leaves
                        // both untouched.
                        DatabaseType dt = new DatabaseType();
                        if (dt.ShowDialog() == true)
                        {
                            try
                            {
                                if (dt.IsProLibrary)
                                {
                                    // Plain concatenation, not Path.Combine, so any separator
                                    // between the start-up folder and the file name has to come
                                    // from the constant. The copy overwrites the existing library.
                                    string dataBaseStandard = System.Windows.Forms.Application.StartupPath + ConstValue.StandSQLName;
                                    File.Copy(oDialog.FileName, dataBaseStandard, true);
                                }
                                else
                                {
                                    string dataBaseUser = System.Windows.Forms.Application.StartupPath + ConstValue.UserSQLName;
                                    File.Copy(oDialog.FileName, dataBaseUser, true);
                                }
                            }
                            catch (IOException ex)
                            {
                                // A failed copy, for example onto a locked target, shows the
                                // message and returns before the reload, so the in-memory data
                                // stays as it was.
                                MessageBox.Show(ex.Message);
                                return;
                            }

                            // Reloads the in-memory library from the files only if the database
                            // object exists.
                            if (null != App.m_Database)
                            {
                                App.m_Database.LoadFromDatabase();
                            }
                        }
                    }
                }
            });

            CmdExportDB = new RelayCommand(() =>
            {
                // Export asks for the library type first and the target path second, the reverse
                // of import.
                DatabaseType dt = new DatabaseType();
                if (dt.ShowDialog() == true)
                {
                    using (SaveFileDialog oDialog = new SaveFileDialog())
                    {
                        oDialog.Title = "Export Code Library";
                        oDialog.RestoreDirectory = true;
                        oDialog.Filter = "Database File (*.db3) | *.db3";
                        oDialog.ValidateNames = true;

                        if (oDialog.ShowDialog() == DialogResult.OK)
                        {
                            if (dt.IsProLibrary)
                            {
                                string dataBaseStandard = System.Windows.Forms.Application.StartupPath + ConstValue.StandSQLName;
                                // If the chosen library file does not exist, the export does
                                // nothing and shows no message.
                                if (File.Exists(dataBaseStandard))
                                {
                                    // Overwrite is true, so an existing file at the chosen path is
                                    // replaced; by default the save dialog has already asked the
                                    // user about that.
                                    File.Copy(dataBaseStandard, oDialog.FileName, true);
                                }
                            }
                            else
                            {
                                string dataBaseUser = System.Windows.Forms.Application.StartupPath + ConstValue.UserSQLName;
                                if (File.Exists(dataBaseUser))
                                {
                                    File.Copy(dataBaseUser, oDialog.FileName, true);                                                              
                                }
                            }
                        }
                    }
                }
            });

            UpDateDB = new RelayCommand(() =>
            {
                ManualUpdate mUpdate = new ManualUpdate();
                mUpdate.ShowDialog();

                // Reloads after the dialog closes, whatever its outcome.
                App.m_Database.LoadFromDatabase();
            });
            UpDateSet = new RelayCommand(() =>
            {
                // Opens the same automatic-update dialog that MainWindow shows on first start; no
                // reload follows here.
                AutoUpdateDB autoUpdateDB = new AutoUpdateDB();
                autoUpdateDB.ShowDialog();

            });
        }

        /// <summary>
        /// Only defers to the base implementation.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
