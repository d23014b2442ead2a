/*
 * Creates the static code library App.m_Database and fills it from the databases before the base
 * OnStartup runs, so later code such as KeyFunction can query it.
 */
using System.Windows;
using Torbetor.Model;

namespace Torbetor
{
    public partial class App : Application
    {
        /// <summary>
        /// 编码库(用户、标准、共享数据库)
        /// </summary>
        public static KeySetItemInstance m_Database;

        protected override void OnStartup(StartupEventArgs e)
        {
            m_Database = new KeySetItemInstance();
            m_Database.LoadFromDatabase();
            base.OnStartup(e);
        }
    }
}
