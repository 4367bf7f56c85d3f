/*
 * About window that shows the running assembly's version, moves when its text block is dragged and
 * closes from its button.
 */
using System.Windows;
using System.Windows.Input;

namespace solrevia
{
    public partial class about : Window
    {
        public about()
        {
            this.InitializeComponent();
            version.Text = "Версия " + typeof(about).Assembly.GetName().Version;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
