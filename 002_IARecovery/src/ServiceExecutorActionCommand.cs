/*
 * Two command objects that let a caller stop or start a Windows service through the single
 * IServiceCommandExecutor shape. Each wraps a ServiceController and performs its action in
 * ExcuteAction. Each also exposes the status expected before the action, the status expected after
 * it, and a message template whose {0} placeholder is left for the caller to fill.
 */
using System.ServiceProcess;

namespace IA_Recovery
{
    public class StopServiceCommandExecutor : IServiceCommandExecutor
    {
        private ServiceController service;

        public StopServiceCommandExecutor(ServiceController service)
        {
            this.service = service;
        }
        public ServiceController serviceController { get { return service; } }

        /// <summary>
        /// Only issues the stop request. ServiceController.Stop does not wait for the Stopped
        /// status, so the caller must wait for AfterActionStatus itself.
        /// </summary>
        public void ExcuteAction()
        {
            service.Stop();
        }

        /// <summary>
        /// Fixed values describing the expected transition, Running before and Stopped after; they
        /// never read the live service status.
        /// </summary>
        public ServiceControllerStatus BeforeActionStatus
        {
            get
            {
                return ServiceControllerStatus.Running;
            }
        }

        public ServiceControllerStatus AfterActionStatus
        {
            get
            {
                return ServiceControllerStatus.Stopped;
            }
        }

        public string message
        {
            get
            {
                return "Service: {0} running. Attempting to stop service... ";
            }
        }        
    }

    public class StartServiceCommandExecutor : IServiceCommandExecutor
    {
        private ServiceController service;

        public StartServiceCommandExecutor(ServiceController service)
        {
            this.service = service;
        }
        public ServiceController serviceController { get { return service; } }

        /// <summary>
        /// Start returns once the request is sent, without waiting for Running.
        /// </summary>
        public void ExcuteAction()
        {
            service.Start();
        }

        /// <summary>
        /// Fixed values, the reverse of the stop executor: Stopped before and Running after.
        /// </summary>
        public ServiceControllerStatus BeforeActionStatus
        {
            get
            {
                return ServiceControllerStatus.Stopped;
            }
        }

        public ServiceControllerStatus AfterActionStatus
        {
            get
            {
                return ServiceControllerStatus.Running;
            }
        }

        public string message
        {
            get
            {
                return "Service: {0} is stopped. Attempting to start service... ";
            }
        }
    }
}
