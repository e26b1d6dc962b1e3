/*
 * A general-purpose message window with two layouts, chosen by the constructor: a two-button
 * prompt with an optional text box, or a single OK notice. The choice buttons report through
 * DialogResult, while OK only closes the window, which leaves ShowDialog returning false. Unlike
 * the other popups, it never touches the main window's blur.
 */
using System.Windows;
using System.Windows.Controls;

namespace AU3500_FWUpdater
{
    /// <summary>
    /// Dialog.xaml 的互動邏輯
    /// </summary>
    public partial class Dialog : Window
    {
        public Dialog(string title, string message, string leftButtonContent, string rightButtonContent, bool hasTextBox = false)
        {
            InitializeComponent();
            Title = title;
            TextBlock.Text = message;
            // When the text box is visible, TextBox_TextChanged disables LeftButton whenever the
            // box is emptied.
            TextBox.Visibility = hasTextBox ? Visibility.Visible : Visibility.Collapsed;
            LeftButton.Content = leftButtonContent;
            RightButton.Content = rightButtonContent;
        }

        public Dialog(string title, string message, string buttonContent = "OK")
        {
            InitializeComponent();
            Title = title;
            TextBlock.Text = message;
            // This layout hides both choice buttons, so OK is the only way to answer.
            TextBox.Visibility = Visibility.Collapsed;
            LeftButton.Visibility = Visibility.Collapsed;
            RightButton.Visibility = Visibility.Collapsed;
            OkButton.Visibility = Visibility.Visible;
            OkButton.Content = buttonContent;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (TextBox.Text != "")
            {
                LeftButton.IsEnabled = true;
            }
            else
            {
                LeftButton.IsEnabled = false;
            }
        }
    }
}
