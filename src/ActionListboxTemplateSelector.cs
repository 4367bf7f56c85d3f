/*
 * Chooses a template for each list box item: the header row with id "-1" gets ActionTemplate2, and
 * every other Action gets ActionTemplate1.
 */
namespace solrevia
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;

    public class ActionListboxTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Every item must be an Action, or this cast throws.
            Action action = (Action)item;
            Window mainWindow = Application.Current.MainWindow;
            // Resources are looked up on the window whose title equals the fixed string, or on the
            // main window if none matches; FindResource throws if the key is absent there.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.Title == "Jalridex.ru")
                {
                    mainWindow = window;
                    break;
                }
            }
            if (action.id == "-1")
            {
                return (DataTemplate)mainWindow.FindResource("ActionTemplate2");
            }
            return (DataTemplate)mainWindow.FindResource("ActionTemplate1");
        }
    }
}
