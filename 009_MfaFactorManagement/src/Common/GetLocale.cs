/*
 * Captures the thread's culture name once, at construction; later culture changes are not
 * reflected.
 */
using System;
using System.Threading;

namespace MfaFactorManagement.Common
{
    class GetLocale
    {
        readonly string _culture = Thread.CurrentThread.CurrentCulture.Name;
        public String GetL10N()
        {
            return _culture;
        }
    }
}
