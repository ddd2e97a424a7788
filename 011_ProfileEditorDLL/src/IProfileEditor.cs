/*
 * Declares a contract for starting the application through one parameterless call.
 */
namespace ProfileEditorDLL
{
    public interface IProfileEditor
    {
        void ApplicationRun();
    }
}
