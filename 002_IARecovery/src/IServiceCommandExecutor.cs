using System.ServiceProcess;

namespace IA_Recovery
{
    /// <summary>
    /// One action on a service for AdministrativeUninstaller.CommandService: it is taken only when the service is in
    /// BeforeActionStatus, and succeeds when the service reaches AfterActionStatus. message is a format string that
    /// takes the service name.
    /// </summary>
    public interface IServiceCommandExecutor
    {
        ServiceController serviceController { get; }

        void ExcuteAction();

        ServiceControllerStatus BeforeActionStatus { get; }

        ServiceControllerStatus AfterActionStatus { get; }

        string message { get; }
    }
}
