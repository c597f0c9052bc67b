using System.Windows;

namespace VisualEditor
{
    /// <summary>
    /// Запрос на восстановление автосохраненной работы после аварийного завершения.
    /// ShowDialog returns true for "Да" and false for "Нет" or a closed window.
    /// </summary>
    public partial class Restore : Window
    {
        public Restore()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
