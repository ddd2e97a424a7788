using System;

namespace ProfileEditor
{
    static class Program
    {
        /// <summary>
        /// WPF needs a single-threaded apartment for its windows, or creating them throws.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ProfileEditorDLL.IProfileEditor editor = new ProfileEditorDLL.ProfileEditor();
            editor.ApplicationRun();
        }
    }
}
