/*
 * Two-value enum that tells an enroll landing page apart from an info page.
 */
using System.Windows;

namespace MfaFactorManagement.AMTLocation
{    
    public enum PageType
    {
        EnrollLanding, ShowInfo
    }
}
