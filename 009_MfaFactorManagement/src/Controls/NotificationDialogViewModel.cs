/*
 * Holds the heading, body text and button label that NotificationDialog's constructor fills in.
 */
using MfaFactorManagement.Common;

namespace MfaFactorManagement.Controls
{
    public class NotificationDialogViewModel:ViewModelBase
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string OkText { get; set; }
    }
}
