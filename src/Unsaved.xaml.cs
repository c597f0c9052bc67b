using System.Windows;

namespace VisualEditor
{
    /// <summary>
    /// Запрос о несохраненных изменениях при закрытии программы.
    /// ShowDialog returns true with action "save" or "nosave", and false for "Отмена" or a closed
    /// window (closing is then cancelled).
    /// </summary>
    public partial class Unsaved : Window
    {
        /// <summary>
        /// The choice made: "save" or "nosave"; read only when ShowDialog returned true.
        /// </summary>
        public string action;

        public Unsaved()
        {
            InitializeComponent();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            action = "save";
            DialogResult = true;
        }

        private void NoSaveButton_Click(object sender, RoutedEventArgs e)
        {
            action = "nosave";
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
