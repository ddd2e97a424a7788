using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AuthenticateProfileEditor.Helper.Behaviors
{
    // Define a class that contains an attached dependency property. This property
    //lets you put a double-click handler on a ListViewItem.
    public class DoubleClickBehavior
    {
        // Property for associating an ICommand instance with a ListViewItem
        public static DependencyProperty DoubleClickCommandProperty =
          DependencyProperty.RegisterAttached("DoubleClick", typeof(ICommand), typeof(DoubleClickBehavior),
                                    new FrameworkPropertyMetadata((ICommand)null,
                                      new PropertyChangedCallback(DoubleClickChanged)));

        // Getters and setters for the property.
        public static void SetDoubleClick(DependencyObject pTargetObject, ICommand pValueToSet)
        {
            pTargetObject.SetValue(DoubleClickCommandProperty, pValueToSet);
        }

        public static ICommand GetDoubleClick(DependencyObject pTargetObject)
        {
            return (ICommand)pTargetObject.GetValue(DoubleClickCommandProperty);
        }

        // Change handler for the property. It attaches 
        // or detaches the double-click handler.
        static void DoubleClickChanged(DependencyObject pTargetObject, DependencyPropertyChangedEventArgs e)
        {
            // Only a ListViewItem gets the handler. On other elements the command is stored but
            // never runs.
            ListViewItem vItem = pTargetObject as ListViewItem;
            if (vItem == null)
                return;

            // Subscribes only when the value goes from null to a command. Swapping one command for
            // another keeps a single subscription, because the handler reads the current command
            // at click time.
            if ((e.OldValue == null) && (e.NewValue != null))
                vItem.MouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);
            else if ((e.OldValue != null) && (e.NewValue == null))
                vItem.MouseDoubleClick -= new MouseButtonEventHandler(item_MouseDoubleClick);
        }

        // Event handler for the double-click event on a ListViewItem.
        // It retrieves the ICommand from the dependency property, and
        // executes that command.
        static void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the ListViewItem the handler was attached to.
            UIElement vObject = (UIElement)sender;
            ICommand vCommand = (ICommand)vObject.GetValue(DoubleClickCommandProperty);
            // CanExecute receives the clicked item, while Execute receives null.
            if (vCommand.CanExecute(vObject))
                vCommand.Execute(null);
        }
    }
}
