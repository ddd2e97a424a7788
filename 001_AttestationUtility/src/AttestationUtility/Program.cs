/*
 * Entry point that prints the header, lets AttestationCommandHelper.Parse pick a command and runs
 * it. It returns the command's result as the exit code, or 0 when help was shown; any exception
 * prints its message to standard error and returns its HResult.
 */
using System;

namespace AttestationUtility
{
    class Program
    {
        static int Main(string[] args)
        {
            int exitCode = 0;
            try
            {
                AttestationCommandHelper.PrintHeader();
                IAttestationCommand command = AttestationCommandHelper.Parse(args);
                if (command != null)
                {
                    exitCode = (int)command.Run();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return e.HResult;
            }
            return exitCode;
        }
    }
}
