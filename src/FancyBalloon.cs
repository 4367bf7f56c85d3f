/*
 * Taskbar-icon balloon whose content is built at run time from the XAML inside a response's
 * message element, and whose close handler closes the balloon on the icon that hosts it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using H.NotifyIcon;

namespace Samples
{
    public partial class FancyBalloon : UserControl
    {
        public FancyBalloon()
        {
            this.InitializeComponent();
        }

        public FancyBalloon(XmlDocument response) : this()
        {
            message_content.Content = XamlReader.Parse(response["response"]["message"].InnerXml);
        }

        private void close_balloon(object sender, RoutedEventArgs e)
        {
            TaskbarIcon.GetParentTaskbarIcon(this).CloseBalloon();
        }
    }
}
