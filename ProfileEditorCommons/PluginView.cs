using System.Windows.Controls;

namespace ProfileEditorCommons
{
    /// <summary>
    /// A view a plug-in hands to the editor; the editor refreshes it when its tab is shown.
    /// </summary>
    public class PluginView : UserControl
    {
        /// <summary>
        /// Re-reads the bound data so the view shows the current profile.
        /// </summary>
        public virtual void Refresh()
        {
            var context = DataContext;
            DataContext = null;
            DataContext = context;
        }
    }
}
