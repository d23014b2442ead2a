using System.Windows;

namespace Torbetor
{
    /// <summary>
    /// Chooses the code library: professional (dat/stand_db.db3) or user (dat/user_db.db3)
    /// </summary>
    public partial class DatabaseType : Window
    {
        public DatabaseType()
        {
            InitializeComponent();
        }

        /// <summary>
        /// true when the professional code library is chosen
        /// </summary>
        public bool IsProLibrary
        {
            get
            {
                // IsChecked is a nullable bool; an indeterminate state counts as the user library.
                return this.rdoProLibrary.IsChecked == true;
            }
        }

        private void butOK_Click(object sender, RoutedEventArgs e)
        {
            // No other path sets DialogResult to true, so closing the window otherwise means no
            // selection.
            this.DialogResult = true;
        }
    }
}
