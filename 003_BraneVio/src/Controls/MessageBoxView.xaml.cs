/*
 * Shows modal message dialogs, or Windows Forms balloon tips in their place while the main window
 * is minimized. The public static helpers (Warn, Error, WarnConfirm, AskOrCancel, ShowMsgNoReply)
 * build button definitions bound to this class's routed commands and pass them into the private
 * ShowMsg. ShowMsg moves the work onto the application dispatcher and falls back to a standard WPF
 * MessageBox if something throws before a reply was delivered. ShowMsgInThread picks either the
 * balloon path or ShowMsgWindow; the balloon path keeps the request in static fields so the
 * balloon click or close handler can later open the dialog or answer false. The command handlers
 * set Result and close the window, and ShowMsgWindow hands that Result back to the caller's
 * callback.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Forms;
using BraneVio.Properties;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using IDataErrorInfo = System.ComponentModel.IDataErrorInfo;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;

namespace BraneVio.Controls
{
    /// <summary>
    /// Interaction logic for MessageBoxView.xaml
    /// </summary>
    public partial class MessageBoxView : Window
    {
        #region Fields
        /// <summary>
        /// Created on first access through ButtonDefinitions; ShowMsgWindow fills it before
        /// ShowDialog, in the order the definitions were passed.
        /// </summary>
        private ObservableCollection<MessageBoxButtonDefinition> _buttonDefinitions;

        /// <summary>
        /// Passed to ShowBalloonTip as the balloon display time: 30000 ms is 30 seconds.
        /// </summary>
        private const int DefaultBalloonTipTimeout = 30000; // 30 seconds, in milliseconds

        /// <summary>
        /// Holds the single pending balloon request. A newer balloon request replaces it, so the
        /// click and close handlers only ever see the latest request's callback.
        /// </summary>
        private static MessageData currentData; // currentData as a class scope parameter to handle user clicking other tabs
        /// <summary>
        /// Looked up by reflection the first time a balloon is needed. Once it is non-null it stays
        /// cached for all later balloons.
        /// </summary>
        private static NotifyIcon appNotifyIcon = null;
        /// <summary>
        /// Set to true just before a balloon is shown and cleared by either balloon handler;
        /// SimulateBalloonClicke acts only while it is true.
        /// </summary>
        private static bool _isBalloonShowing = false; // to track the balloon status to avoid null pointer exception both in onclicked and onclosed event handler
        #endregion

        #region Dependency Properties
        /// <summary>
        /// Registers the <see cref="Header"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(MessageBoxView), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Registers the <see cref="Message"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(MessageBoxView));

        /// <summary>
        /// Registers the <see cref="MessageIcon"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageIconProperty =
            DependencyProperty.Register(nameof(MessageIcon), typeof(ImageSource), typeof(MessageBoxView));

        /// <summary>
        /// Registers the <see cref="StopShowingBinding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StopShowingBindingProperty =
            DependencyProperty.Register(nameof(StopShowingBinding), typeof(BindingBase), typeof(MessageBoxView), new PropertyMetadata(OnStopShowingBindingChanged));

        /// <summary>
        /// Registers the <see cref="CanStopShowing"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CanStopShowingProperty =
            DependencyProperty.Register(nameof(CanStopShowing), typeof(bool), typeof(MessageBoxView));

        /// <summary>
        /// Identifies the confirm command.
        /// </summary>
        public static RoutedCommand CloseConfirmCommand = new RoutedCommand("CloseConfirm", typeof(MessageBoxView));
        /// <summary>
        /// Identifies the cancel command.
        /// </summary>
        public static RoutedCommand CancelCommand = new RoutedCommand("Cancel", typeof(MessageBoxView));
        /// <summary>
        /// Identifies the abort command.
        /// </summary>
        public static RoutedCommand AbortCommand = new RoutedCommand("Abort", typeof(MessageBoxView));
        /// <summary>
        /// Identifies the retry command.
        /// </summary>
        public static RoutedCommand RetryCommand = new RoutedCommand("Retry", typeof(MessageBoxView));
        /// <summary>
        /// Identifies the ignore command.
        /// </summary>
        public static RoutedCommand IgnoreCommand = new RoutedCommand("Ignore", typeof(MessageBoxView));

        /// <summary>
        /// Initializes the <see cref="MessageBoxView"/> class.
        /// </summary>
        static MessageBoxView()
        {
            // register command execution handlers
            CommandManager.RegisterClassCommandBinding(typeof(MessageBoxView), new CommandBinding(CloseConfirmCommand, OnConfirmExecuted));
            // Class-level bindings apply to every MessageBoxView, so any button using these
            // commands reaches the static handlers below with the window as sender. Confirm and
            // retry yield true, cancel and ignore yield false, and abort yields null.
            CommandManager.RegisterClassCommandBinding(typeof(MessageBoxView), new CommandBinding(CancelCommand, OnCancelExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(MessageBoxView), new CommandBinding(AbortCommand, OnAbortExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(MessageBoxView), new CommandBinding(RetryCommand, OnRetryExecuted));
            CommandManager.RegisterClassCommandBinding(typeof(MessageBoxView), new CommandBinding(IgnoreCommand, OnIgnoreExecuted));
        }
        #endregion

        public MessageBoxView()
        {
            InitializeComponent();
        }

        public Uri WindowIcon
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the <see cref="HeaderProperty"/>.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageProperty"/>.
        /// </summary>
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageIconProperty"/>.
        /// </summary>
        public ImageSource MessageIcon
        {
            get { return (ImageSource)GetValue(MessageIconProperty); }
            set { SetValue(MessageIconProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="StopShowingBindingProperty"/>.
        /// </summary>
        public BindingBase StopShowingBinding
        {
            get { return (BindingBase)GetValue(StopShowingBindingProperty); }
            set { SetValue(StopShowingBindingProperty, value); }
        }

        /// <summary>
        /// Triggered when <see cref="StopShowingBindingProperty"/> is changed.
        /// </summary>
        private static void OnStopShowingBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var messageBox = sender as MessageBoxView;
            var newBinding = e.NewValue as BindingBase;

            if (messageBox != null)
            {
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="CanStopShowingProperty"/>.
        /// </summary>
        public bool CanStopShowing
        {
            get { return (bool)GetValue(CanStopShowingProperty); }
            set { SetValue(CanStopShowingProperty, value); }
        }

        /// <summary>
        /// Gets the "result" of the dialog, indicating which button was clicked to close it.
        /// </summary>
        public bool? Result { get; private set; }

        /// <summary>
        /// Gets the collection of button data (which includes a button's text, command, and possible "IsPrimary" values).
        /// </summary>
        public ObservableCollection<MessageBoxButtonDefinition> ButtonDefinitions
        {
            // Creates the collection lazily and then returns the same instance each time, so
            // ShowMsgWindow can call Add without a null check.
            get { return _buttonDefinitions ?? (_buttonDefinitions = new ObservableCollection<MessageBoxButtonDefinition>()); }
        }
        /// <summary>
        /// Frees the GDI bitmap handle that BitmapToBitmapImage obtains from GetHbitmap.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Ref: http://stackoverflow.com/questions/15807289/c-sharp-convert-system-drawing-bitmap-to-system-windows-media-imaging-bitmapimag
        /// </summary>

        private static BitmapSource BitmapToBitmapImage(Bitmap bitmap)
        {
            // GetHbitmap creates a new GDI handle owned by the caller. The finally block deletes
            // it whether or not the conversion throws, so showing many dialogs does not pile up
            // handles.
            IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    // A zero palette handle, an empty rect (the whole bitmap) and default size
                    // options convert the bitmap at its own size.
                    return Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero ,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
        }

        /// <summary>
        /// The common path behind every public overload; setMainWindowAsOwner is the only thing
        /// that separates the normal entry points from the _SkipSetOwner ones.
        /// </summary>
        private static void ShowMsg(string title, string header, string message, MessageBoxType msgType,
            bool canStopShowing, BindingBase stopShowBinding, object dataContext, Action<bool?> replyCallback,
            bool canShowAsBalloon, bool setMainWindowAsOwner, params MessageBoxButtonDefinition[] definitions)
        {
            // Set by the wrapped callback, so the exception filter below can tell whether the
            // caller has already been answered.
            bool replied = false;
            // Wraps the caller's callback so a reply marks replied first. If an exception is
            // thrown after that (for example inside the callback itself), the filter is false, so
            // no second box is shown and the exception propagates.
            Action<bool?> callback = replyCallback == null ? null : new Action<bool?>(r => { replied = true; replyCallback(r); });
            try
            {
                // ensure that dispatcher thread is used.
                if (Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
                {
                    // Invoke is synchronous: a background caller blocks until ShowMsgInThread
                    // returns, which on the dialog path means until the dialog closes. Exceptions
                    // thrown on the dispatcher come back through Invoke, so the catch below still
                    // sees them.
                    Application.Current.Dispatcher.Invoke(() => ShowMsgInThread(title, header, message, msgType,
                        canStopShowing, stopShowBinding, dataContext, callback, canShowAsBalloon, setMainWindowAsOwner, definitions));
                }
                else
                {
                    // Already on the application dispatcher, so the call runs directly.
                    ShowMsgInThread(title, header, message, msgType, canStopShowing, stopShowBinding, dataContext,
                        callback, canShowAsBalloon, setMainWindowAsOwner, definitions);
                }
            }
            catch when (!replied)
            {
                // in case the message box creation crashed, we use standard msg box to show the message anyway
                MessageBoxImage image = MessageBoxImage.None;
                MessageBoxButton buttontype = MessageBoxButton.OK;
                // Maps the message type to a stock icon and button set for the fallback box.
                // Example: Confirmation gives Question with YesNoCancel, while Information, Error
                // and FatalError keep OK.
                switch (msgType)
                {
                    case MessageBoxType.Confirmation:
                        image = MessageBoxImage.Question;
                        buttontype = MessageBoxButton.YesNoCancel;
                        break;
                    // AbortRetryIgnore uses the same Question and YesNoCancel combination as
                    // Confirmation.
                    case MessageBoxType.AbortRetryIgnore:
                        image = MessageBoxImage.Question;
                        buttontype = MessageBoxButton.YesNoCancel;
                        break;
                    case MessageBoxType.Information:
                        image = MessageBoxImage.Asterisk;
                        break;
                    case MessageBoxType.Warning:
                        image = MessageBoxImage.Exclamation;
                        // A Warning with two or more definitions, such as WarnConfirm's Cancel and
                        // OK pair, gets OKCancel; a single definition gets OK.
                        buttontype = definitions != null && definitions.Length > 1 ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
                        break;
                    case MessageBoxType.Error:
                        image = MessageBoxImage.Hand;
                        break;
                    case MessageBoxType.FatalError:
                        image = MessageBoxImage.Hand;
                        break;
                    default:
                        break;
                }
                // The fallback box has no owner and shows only message and title; header, buttons
                // and the stop-showing option are not used.
                MessageBoxResult replyVal = System.Windows.MessageBox.Show(message, title, buttontype, image);
                if (replyCallback != null)
                {
                    // OK and Yes answer true and No answers false. Everything else, including
                    // Cancel and closing the box, answers null.
                    if (replyVal == MessageBoxResult.OK || replyVal == MessageBoxResult.Yes)
                    {
                        replyCallback.Invoke(true);
                    } else if (replyVal == MessageBoxResult.No)
                    {
                        replyCallback.Invoke(false);
                    }
                    else // Cancel, default 
                    {
                        replyCallback.Invoke(null);
                    }
                }  // ignore replyVal if callback is not set
            }
        }


        /// <summary>
        /// Show a message with a callback which accepts a reply, where "dataContext" is the data-context for the dialog window itself.
        /// </summary>
        public static void ShowMsg(string title, string header, string message, MessageBoxType msgType,
            bool canStopShowing, BindingBase stopShowBinding, object dataContext, Action<bool?> replyCallback,
            bool canShowAsBalloon, params MessageBoxButtonDefinition[] definitions)
        {
            // Passes true, so ShowMsgWindow makes the main window the dialog's owner.
            ShowMsg(title, header, message, msgType, canStopShowing, stopShowBinding, dataContext, replyCallback,
                canShowAsBalloon, true, definitions);
        }

        public static void ShowMsg_SkipSetOwner(string title, string header, string message, MessageBoxType msgType,
    bool canStopShowing, BindingBase stopShowBinding, object dataContext, Action<bool?> replyCallback,
    bool canShowAsBalloon, params MessageBoxButtonDefinition[] definitions)
        {
            // Passes false, so ShowMsgWindow leaves the dialog's Owner unset.
            ShowMsg(title, header, message, msgType, canStopShowing, stopShowBinding, dataContext, replyCallback,
                canShowAsBalloon, false, definitions);
        }
        /// <summary>
        /// Must run on the application dispatcher thread; ShowMsg makes sure of this before
        /// calling. The balloon path is taken only when a main window exists, is minimized, and
        /// canShowAsBalloon is true.
        /// </summary>
        private static void ShowMsgInThread(string title, string header, string message, MessageBoxType msgType,
            bool canStopShowing, BindingBase stopShowBinding, object dataContext, Action<bool?> replyCallback,
            bool canShowAsBalloon, bool setMainWindowAsOwner, params MessageBoxButtonDefinition[] definitions)
        {
            // If main window is minimized, we want to show balloon so the main window with the msg wont' pop up on top of the GAUI.
            // If the replay call back has been set, then we have to call the replyCallback when user clicked the balloon or closed it;
            // Otherwise, the main window will not be modal.
            if ((Application.Current.MainWindow != null &&
                Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized) &&
                canShowAsBalloon)
            {
                // The main window must expose a public NotifyIcon property whose value exposes a
                // NotifyIcon property of type NotifyIcon. If either property is absent, the call
                // throws, which sends ShowMsg to its fallback box.
                if (appNotifyIcon == null)
                {
                    var notifIcon = Application.Current.MainWindow.GetType().GetProperty("NotifyIcon")
                        .GetValue(Application.Current.MainWindow, null);
                    appNotifyIcon = notifIcon.GetType().GetProperty("NotifyIcon").GetValue(notifIcon, null) as NotifyIcon;

                    if (appNotifyIcon == null)
                    {
                        // No balloon and no dialog are shown, and the callback is not invoked.
                        return;
                    }
                }
               
                var icon = ToolTipIcon.None;
                // Confirmation uses the Info icon too. FatalError and AbortRetryIgnore keep
                // ToolTipIcon.None.
                switch (msgType)
                {
                    case MessageBoxType.Information:
                    case MessageBoxType.Confirmation:
                        icon = ToolTipIcon.Info;
                        break;
                    case MessageBoxType.Warning:
                        icon = ToolTipIcon.Warning;
                        break;
                    case MessageBoxType.Error:
                        icon = ToolTipIcon.Error;
                        break;
                }

                // keep a current msg data for later use in balloon clicked handler 
                currentData = new MessageData
                {
                    Title = title,
                    Message = message,
                    MessageType = msgType,
                    CanStopShowing = canStopShowing,
                    DataContext = dataContext,
                    StopShowingBinding = stopShowBinding,
                    ButtonDefinitions = definitions,
                    Callback = replyCallback
                };

                // use one event to handle the condition when the user does not close the balloon but closes the main window continually
                appNotifyIcon.BalloonTipClicked -= OnBalloonClicked;
                // Removing before adding keeps exactly one subscription of each handler, even when
                // several messages arrive while minimized; removing a handler that is not attached
                // does nothing.
                appNotifyIcon.BalloonTipClosed -= OnBalloonClosed;
                appNotifyIcon.BalloonTipClicked += OnBalloonClicked;
                appNotifyIcon.BalloonTipClosed += OnBalloonClosed;

                // Set before ShowBalloonTip so SimulateBalloonClicke can replay a click as soon as
                // the balloon is up.
                _isBalloonShowing = true;

                // Add msg title to balloon tip.
                appNotifyIcon.ShowBalloonTip(DefaultBalloonTipTimeout, title, message, icon);
            }
            else
            {
                // Dialog path: ShowMsgWindow blocks in ShowDialog, and the callback then receives
                // the button's Result.
                if (replyCallback != null)
                {
                    replyCallback(ShowMsgWindow(title, header, message, msgType, canStopShowing, stopShowBinding, dataContext, setMainWindowAsOwner, definitions));
                    return;
                }

                ShowMsgWindow(title, header, message, msgType, canStopShowing, stopShowBinding, dataContext, setMainWindowAsOwner, definitions);
            }
        }

        /// <summary>
        /// Replays a balloon click in code when a balloon is marked as showing; the null sender and
        /// args are not used by the handler.
        /// </summary>
        public static void SimulateBalloonClicke()
        {
            if (_isBalloonShowing)
            {
                OnBalloonClicked(null, null);
            }
        }

        private static void OnBalloonClicked(object sender, EventArgs e)
        {
             // Cleared first, so a repeated simulated click after this one is ignored.
             _isBalloonShowing = false;
            // No pending request, for example when the close handler already answered it, so there
            // is nothing to show.
            if (currentData == null)
            {
                return;
            }

            var mainWin = Application.Current.MainWindow;

            // Detaches both handlers before the modal dialog opens, so a BalloonTipClosed raised
            // during the dialog's message loop cannot also answer this request or clear
            // currentData while it is still being read.
            if (appNotifyIcon != null)
            {
                // reset the event handler so that we don't show another msg under this instance
                appNotifyIcon.BalloonTipClicked -= OnBalloonClicked;
                appNotifyIcon.BalloonTipClosed -= OnBalloonClosed;
            }

            // Restores the main window through a public parameterless method named
            // RestoreFromSysTray when one exists. Without it, the dialog is still shown.
            if (mainWin != null)
            {
                // use reflection to invoke restore the window
                var methodInfo = mainWin.GetType().GetMethod("RestoreFromSysTray");

                if (methodInfo != null)
                {
                    methodInfo.Invoke(mainWin, null);
                }
            }

            // The dialog opened from a balloon always passes true for the owner flag, whatever
            // overload queued the request.
            if (currentData.Callback != null)
            {
                currentData.Callback(ShowMsgWindow(currentData.Title, currentData.Header, currentData.Message, currentData.MessageType,
               currentData.CanStopShowing, currentData.StopShowingBinding, currentData.DataContext, true, currentData.ButtonDefinitions));

            }
            else
            {
                ShowMsgWindow(currentData.Title, currentData.Header, currentData.Message, currentData.MessageType,
                    currentData.CanStopShowing, currentData.StopShowingBinding, currentData.DataContext, true, currentData.ButtonDefinitions);
            }
            
            
            // wipe out current data
            currentData = null;
        }

        /// <summary>
        /// Runs when the balloon is closed or times out without a click. The caller gets false and
        /// no dialog is shown.
        /// </summary>
        private static void OnBalloonClosed(object sender, EventArgs e)
        {
            _isBalloonShowing = false;
            if (currentData == null)
            {
                return;
            }

            // update the caller saying we got cancelled.
            if (currentData.Callback != null)
            {
                // Closing the balloon is reported as false, not null.
                currentData.Callback(false);
            }

            // wipe out current data
            currentData = null;

            if (appNotifyIcon != null)
            {
                // reset the event handler so that we don't show another msg under this instance
                appNotifyIcon.BalloonTipClicked -= OnBalloonClicked;
                appNotifyIcon.BalloonTipClosed -= OnBalloonClosed;
            }
        }

        /// <summary>
        /// Builds, fills and shows one modal dialog, then returns its Result. Result stays null
        /// when the window closes without any command, such as from the title bar.
        /// </summary>
        private static bool? ShowMsgWindow(string title, string header, string message, MessageBoxType msgType,
            bool canStopShowing, BindingBase stopShowBinding, object dataContext, bool setMainWindowAsOwner, params MessageBoxButtonDefinition[] definitions)
        {
            var mainWin = Application.Current.MainWindow;
            var msgBox = new MessageBoxView();
            msgBox.DataContext = dataContext;

          
            // Owner is set only when a main window exists and the caller asked for it; an owned
            // dialog stays above its owner.
            if (mainWin != null && mainWin != msgBox && setMainWindowAsOwner)
            {
                msgBox.Owner = Application.Current.MainWindow;
            }
            
            msgBox.Header = header;
            msgBox.Title = title;
            msgBox.Message = message;
            System.Drawing.Bitmap msgImg = null;
            // Picks the stock system icon. Example: FatalError uses the Error icon, and
            // Confirmation, AbortRetryIgnore and any unlisted value use Information.
            switch (msgType)
            {
                case MessageBoxType.Error:
                    msgImg = SystemIcons.Error.ToBitmap();
                    break;
                case MessageBoxType.Information:
                case MessageBoxType.Confirmation:
                case MessageBoxType.AbortRetryIgnore:
                    msgImg = SystemIcons.Information.ToBitmap();
                    break;
                case MessageBoxType.Warning:
                    msgImg = SystemIcons.Warning.ToBitmap();
                    break;
                case MessageBoxType.FatalError:
                    msgImg =SystemIcons.Error.ToBitmap() ;
                    break;
                default:
                    msgImg = SystemIcons.Information.ToBitmap();
                    break;
            }

            // Converts the System.Drawing bitmap into a WPF BitmapSource so the XAML can bind it
            // as MessageIcon.
            msgBox.MessageIcon = BitmapToBitmapImage(msgImg);

            // Buttons are added in the order passed; the helpers below rely on that order for
            // layout.
            foreach (var def in definitions)
            {
                msgBox.ButtonDefinitions.Add(def);
            }

            // The binding is applied only when stopping is allowed and a binding was supplied.
            // Otherwise StopShowingBinding keeps its default.
            msgBox.CanStopShowing = canStopShowing;
            if (canStopShowing && stopShowBinding != null)
            {
                msgBox.StopShowingBinding = stopShowBinding;
            }

            // While the dialog is open, closing the last window will not end the application, for
            // example when the dialog is unowned or no main window is up yet.
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // Blocks until a command handler or the user closes the window.
            msgBox.ShowDialog();
            var reply = msgBox.Result;

            // Afterwards the mode is set to OnLastWindowClose, not back to whatever mode was in
            // effect before.
            Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

            return reply;
        }

        /// <summary>
        /// Overload without a data context: forwards null as the dialog's DataContext.
        /// </summary>
        public static void ShowMsg(string title, string header, string message, MessageBoxType msgType,
            bool canStopShowing, BindingBase stopShowBinding, Action<bool?> relpyCallback, bool canShowAsBalloon, params MessageBoxButtonDefinition[] definitions)
        {
            ShowMsg(title, header, message, msgType, canStopShowing, stopShowBinding, null, relpyCallback, canShowAsBalloon, definitions);
        }

        public static void ShowMsgNoReply(string title, string header, string message, MessageBoxType msgType, string buttonText,
            bool canStopShowing, BindingBase stopShowBinding, bool canShowAsBalloon)
        {
            // Single primary OK-style button bound to CloseConfirmCommand, with no callback, so
            // the dialog's result is discarded.
            ShowMsg(title, header, message, msgType, canStopShowing, stopShowBinding, null, canShowAsBalloon, new MessageBoxButtonDefinition(buttonText, CloseConfirmCommand, true));
        }
        public static void ShowMsgNoReply_SkipSetOwner(string title, string header, string message, MessageBoxType msgType, string buttonText,
            bool canStopShowing, BindingBase stopShowBinding, bool canShowAsBalloon)
        {
            // Same single-button setup, but through the path that leaves Owner unset and passes
            // null for both data context and callback.
            ShowMsg_SkipSetOwner(title, header, message, msgType, canStopShowing, stopShowBinding, null, null, canShowAsBalloon, new MessageBoxButtonDefinition(buttonText, CloseConfirmCommand, true));
        }

        public static void ShowMsgNoReply(string title, string header, string message, MessageBoxType msgType, string buttonText, bool canShowAsBalloon)
        {
            // The cast types the null as the reply callback argument. canStopShowing is false and
            // no binding is passed.
            ShowMsg(title, header, message, msgType, false, null, (Action<bool?>)null, canShowAsBalloon, new MessageBoxButtonDefinition(buttonText, CloseConfirmCommand, true));
        }

        public static void Warn(string title, string header, string message,
            bool canStopShowing, BindingBase stopShowBinding, bool canShowAsBalloon)
        {
            // A warning with one button whose text comes from the OK resource string.
            ShowMsgNoReply(title, header, message, MessageBoxType.Warning, BraneVio.Properties.Resources.OK, canStopShowing, 
                stopShowBinding, canShowAsBalloon);
        }

        public static void Warn(string title, string header, string message, bool canShowAsBalloon)
        {
            // Disables the stop-showing option and passes no binding.
            Warn(title, header, message, false, null, canShowAsBalloon);
        }

        public static void Error(string title, string header, string message)
        {
            // canShowAsBalloon is false, so an error never becomes a balloon; it is always a
            // dialog or the fallback box.
            ShowMsgNoReply(title, header, message, MessageBoxType.Error, BraneVio.Properties.Resources.OK, false);
        }
        public static void Error_SkipSetOwner(string title, string header, string message)
        {
            // Error dialog without an owner, built directly with one primary OK button and no
            // callback or data context.
            ShowMsg_SkipSetOwner(title, header, message, MessageBoxType.Error, false, null, null, null, false, new MessageBoxButtonDefinition(BraneVio.Properties.Resources.OK, MessageBoxView.CloseConfirmCommand, true));
        }
        public static void WarnConfirm(
            string title, string message,
            bool canStopShowing, BindingBase stopShowBinding, Action<bool?> replyCallback, bool canShowAsBalloon)
        {
          // Uses the title as the header as well. Cancel is listed first and marked primary,
          // answering false through CancelCommand; OK answers true through CloseConfirmCommand.
          ShowMsg(title, title, message, MessageBoxType.Warning, canStopShowing, stopShowBinding, replyCallback,
              canShowAsBalloon, new MessageBoxButtonDefinition( BraneVio.Properties.Resources.ButtonCancel, CancelCommand, true),
              new MessageBoxButtonDefinition( BraneVio.Properties.Resources.OK, CloseConfirmCommand));
        }

        public static void WarnConfirm
        (string title, string message, Action<bool?> replyCallback, bool canShowAsBalloon)
        {
            // Disables the stop-showing option and passes no binding.
            WarnConfirm(title, message, false, null, replyCallback, canShowAsBalloon);
        }

        public static void AskOrCancel(
            string title, string header, string message,
            bool canStopShowing, BindingBase stopShowBinding, Action<bool?> replyCallback, bool canShowAsBalloon)
        {
            // A three-state question: Yes gives true, No gives false through CancelCommand, and
            // Cancel gives null through AbortCommand. Yes is primary, and the button texts are
            // literal strings, not resources.
            ShowMsg(title, header, message, MessageBoxType.Confirmation, canStopShowing, stopShowBinding, replyCallback, canShowAsBalloon,
                new MessageBoxButtonDefinition("Yes", CloseConfirmCommand, true),
                new MessageBoxButtonDefinition("No", CancelCommand), new MessageBoxButtonDefinition("Cancel", AbortCommand));
        }

        public static void AskOrCancel(
            string title, string message, Action<bool?> replyCallback, bool canShowAsBalloon)
        {
            // Uses the title as the header and disables the stop-showing option.
            AskOrCancel(title, title, message, false, null, replyCallback, canShowAsBalloon);
        }
        #region Command Handlers

        private static void OnAbortExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as MessageBoxView;
            if (control == null) return;

            // Abort answers null, so AskOrCancel's Cancel button gives the same result as closing
            // the window.
            control.Result = null;
            control.DialogResult = null;

            control.Close();
        }

        private static void OnRetryExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as MessageBoxView;
            if (control == null) return;

            // Retry answers true, the same as confirm.
            control.Result = true;
            control.DialogResult = true;

            control.Close();
        }

        private static void OnIgnoreExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as MessageBoxView;
            if (control == null) return;

            // Ignore answers false, the same as cancel.
            control.Result = false;
            control.DialogResult = false;

            control.Close();
        }


        private static void OnConfirmExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as MessageBoxView;
            if (control == null) return;

            // Result, not DialogResult, is what ShowMsgWindow reads after ShowDialog returns.
            control.Result = true;
            control.DialogResult = true;

            control.Close();
        }

        private static void OnCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var control = sender as MessageBoxView;
            if (control == null) return;

            // Cancel answers false.
            control.Result = false;
            control.DialogResult = false;

            control.Close();
        }

        #endregion

        #region Internal Helpers

        /// <summary>
        /// Snapshot of a balloon request, kept in currentData until the balloon is clicked or
        /// closed.
        /// </summary>
        private class MessageData
        {
            public string Title { get; set; }
            public string Header { get; set; }
            public string Message { get; set; }
            public MessageBoxType MessageType { get; set; }
            public bool CanStopShowing { get; set; }
            public BindingBase StopShowingBinding { get; set; }
            public object DataContext { get; set; }
            /// <summary>
            /// Already wrapped by ShowMsg, so invoking it also marks the request as replied.
            /// </summary>
            public Action<bool?> Callback;

            public MessageBoxButtonDefinition[] ButtonDefinitions;
        }
        /// <summary>
        /// Information is the first member, so default(MessageBoxType) is Information.
        /// </summary>
        public enum MessageBoxType
        {
            Information, //default message type 
            Confirmation,
            Warning,
            Error,
            FatalError,
            AbortRetryIgnore
        }
        #endregion
    }
}
