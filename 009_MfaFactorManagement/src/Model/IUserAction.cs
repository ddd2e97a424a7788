/*
 * Contract for a user action that has a localized title and a Perform method.
 */
using System;

namespace MfaFactorManagement.Model
{
    public interface IUserAction
    {
        String LocalizedTitle { get;  }
        void Perform();
    }
}
