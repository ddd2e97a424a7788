/*
 * An attached property binds an ICommand to double-clicks on ListViewItem elements. Setting it on
 * an item hooks MouseDoubleClick, and setting it back to null unhooks it; other element types are
 * ignored. On a double-click the command is checked with the item as parameter and executed with
 * null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ProfileEditorDLL.Views.Behaviors
{
    public class DoubleClickBehavior
    {

        public static DependencyProperty DoubleClickCommandProperty = DependencyProperty.RegisterAttached(
            "DoubleClick",
            typeof(ICommand),
            typeof(DoubleClickBehavior),
            new FrameworkPropertyMetadata(null, DoubleClickChanged)
        );

        public static void SetDoubleClick(DependencyObject pTargetObject, ICommand pValueToSet) {
            pTargetObject.SetValue(DoubleClickCommandProperty, pValueToSet);
        }

        public static ICommand GetDoubleClick(DependencyObject pTargetObject) {
            return (ICommand)pTargetObject.GetValue(DoubleClickCommandProperty);
        }


        /// <summary>
        /// On changing the property
        /// </summary>
        private static void DoubleClickChanged(DependencyObject pTargetObject, DependencyPropertyChangedEventArgs e) {
            var item = pTargetObject as ListViewItem;
            if (item == null) {
                return;
            }

            // Hooks only on a change from null to a value and unhooks only on a change from a
            // value to null. Replacing one command with another keeps a single handler, which
            // reads the current value at click time.
            if (e.OldValue == null && e.NewValue != null)
                item.MouseDoubleClick += item_MouseDoubleClick;
            if (e.OldValue != null && e.NewValue == null)
                item.MouseDoubleClick -= item_MouseDoubleClick;
        }

        static void item_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            var pTargetObject = (UIElement)sender;
            var command = (ICommand)pTargetObject.GetValue(DoubleClickCommandProperty);

            if (command.CanExecute(pTargetObject))
                command.Execute(null);
        }
    }
}
