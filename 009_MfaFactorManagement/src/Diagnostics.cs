/*
 * Static logging front end over a CppInterface Logging object. Start builds the log folder from
 * three assembly attributes and starts the native logger. Log converts this class's Severity to
 * the native one and forwards each entry, and Stop shuts the logger down and clears it. Log is a
 * silent no-op before Start and after Stop, so callers need no checks of their own.
 */
using System;
using System.IO;
using System.Reflection;
using CppInterface;

namespace MfaFactorManagement
{
    class Diagnostics
    {
        /// <summary>
        /// Shared by all callers; null means logging is not running.
        /// </summary>
        static private Logging logging;

        static public void Start()
        {
            logging = new Logging();
            Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // All three attributes must be on the assembly. If one is missing, the cast yields
            // null and the property access throws.
            string logCompany = ((AssemblyLogCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyLogCompanyAttribute), false)).LogCompany;
            string logProduct = ((AssemblyLogProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyLogProductAttribute), false)).LogProduct;
            string logComponent = ((AssemblyLogComponentAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyLogComponentAttribute), false)).LogComponent;

            string documents = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // For example, with company A, product B and component C the folder is
            // CommonApplicationData\A\B\C\Logs. CreateDirectory makes any missing level and does
            // nothing if all of them exist.
            string logDirectory = Path.Combine(documents, logCompany, logProduct, logComponent, "Logs");

            Directory.CreateDirectory(logDirectory);
            logging.Start(Path.Combine(logDirectory, "FactorManagement.log"),
                        Path.Combine(logDirectory, "FactorManagement.$num.log"));
        }

        static public void Stop()
        {
            if(logging != null)
            {
                logging.Stop();
                // Cleared so that later Log calls are dropped and a second Stop does nothing.
                logging = null;
            }
        }

        public enum Severity
        {
            DEBUG,
            LOW,
            INFO,
            NOTIFICATION,
            WARNING,
            FAILURE,
            FATAL,
            CRITICAL
        };

        static public void Log(string area, Severity severity, string message)
        {
            if (logging != null)
            {
                // Every enum value is matched below to the native value of the same name. This
                // INFO default applies only to a value outside the enum.
                CppInterface.Severity severityParam = CppInterface.Severity.INFO;
                switch (severity)
                {
                    case Severity.DEBUG:
                        severityParam = CppInterface.Severity.DEBUG;
                        break;
                    case Severity.LOW:
                        severityParam = CppInterface.Severity.LOW;
                        break;
                    case Severity.INFO:
                        severityParam = CppInterface.Severity.INFO;
                        break;
                    case Severity.NOTIFICATION:
                        severityParam = CppInterface.Severity.NOTIFICATION;
                        break;
                    case Severity.WARNING:
                        severityParam = CppInterface.Severity.WARNING;
                        break;
                    case Severity.FAILURE:
                        severityParam = CppInterface.Severity.FAILURE;
                        break;
                    case Severity.FATAL:
                        severityParam = CppInterface.Severity.FATAL;
                        break;
                    case Severity.CRITICAL:
                        severityParam = CppInterface.Severity.CRITICAL;
                        break;
                }
                logging.Log(area, severityParam, message);
            }
        }

    }
}
