/*
 * Collects a result name from a text box; one button stores it and closes the window, the other
 * closes it without storing anything.
 */
using System.Windows;
using System.Windows.Controls;

namespace FindObject_wpf
{
    /// <summary>
    /// WindowInput.xaml の相互作用ロジック
    /// </summary>
    public partial class WindowInput : Window
    {
        /// <summary>
        /// Stays null unless button1 is clicked.
        /// </summary>
        public string testResultName;
        public WindowInput()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            testResultName = resultFile_textBox.Text; // エディットボックスの値
            MainWindow f = new MainWindow(this);
            Close();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting testResultName.
            Close();
        }
    }
}
