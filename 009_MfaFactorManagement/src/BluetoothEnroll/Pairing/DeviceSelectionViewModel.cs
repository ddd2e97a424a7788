using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model;
using MfaFactorManagement.Properties;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
    internal class DeviceSelectionViewModel : PairingBaseViewModel
    {
        #region NotifyChangedList<T> Class (supports collection change notification)
        /// <summary>
        /// Same as List, but supports explicit notification when collection changes.
        /// Otherwise, the List is not known to support collection change notification,
        /// so binding against it might not get change notifications automatically.
        /// </summary>
        public class NotifyChangedList<T> : List<T>, INotifyCollectionChanged
        {
            public event NotifyCollectionChangedEventHandler CollectionChanged;

            /// <summary>
            /// Always sends Reset rather than item changes, so bound lists rebuild completely; call
            /// it after the contents change.
            /// </summary>
            public void OnCollectionChanged()
            {
                if (CollectionChanged != null)
                    CollectionChanged(this,
                        new NotifyCollectionChangedEventArgs(
                            NotifyCollectionChangedAction.Reset));
            }
        }
        #endregion // NotifyChangedList<T> Class
        #region DeviceItem Class (enumerated devices)

        /// <summary>
        /// A bluetooth device and its properties as it is shared between the View and View-Model.
        /// </summary>
        public class DeviceItem : ViewModelBase, System.IComparable<DeviceItem>, System.IEquatable<DeviceItem>
        {
            /// <summary>
            /// Wraps one found device for the list and sends the user to pairing when it is chosen.
            /// </summary>
            private BluetoothDevice m_bd;
            // This delegate takes the user to the next step and triggers UI events.
            private BTPairingViewModel.ChangeToPairingDelegate m_change_to_pairing;

            public EmptyCommand Chosen { set; get; }

            public string Name { get { return m_bd.name; } }
            public bool Paired
            {
                set
                {
                    // The device value is stored before notification, so a listener that
                    // reads Paired at once sees the new value.
                    m_bd.is_paired = value;
                    OnPropertyChanged("Paired");    // Inform ourself.
                }
                get
                {
                    return m_bd.is_paired;
                }
            }
            public BluetoothDeviceType BluetoothDeviceType { get { return m_bd.device_type; } }
            /// <summary>
            /// The setter ignores any value; the text is always built from the MAC address.
            /// </summary>
            public string ToolTipText { get { return "Mac Address: " + m_macaddress_string; } set { } }

            private string m_macaddress_string;
            /// <param name="bd">Adapter Interface Device</param>
            /// <param name="changeToPairing">Delegate method to update UI.</param>
            public DeviceItem(BluetoothDevice bd, BTPairingViewModel.ChangeToPairingDelegate changeToPairing)
            {
                m_bd = bd;
                m_change_to_pairing = changeToPairing;
                Chosen = new EmptyCommand(on_chosen); // sets method to call when UI triggers event.
                // Create string version of mac address
                m_macaddress_string = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}",
                    m_bd.mac_address[0],
                    m_bd.mac_address[1],
                    m_bd.mac_address[2],
                    m_bd.mac_address[3],
                    m_bd.mac_address[4],
                    m_bd.mac_address[5]);
            }

            private void on_chosen()
            {
                m_change_to_pairing(m_bd);   // Change the Pairing step of the wizard
            }

            /// <summary>
            /// Sorts by name first and then by MAC text, so devices with the same name stay in a
            /// fixed order.
            /// </summary>
            public int CompareTo(DeviceItem item)
            {
                // Throws if this device's name is null.
                int nameComparison = this.Name.CompareTo(item.Name);
                if (nameComparison != 0)
                {
                    return nameComparison;
                }
                return m_macaddress_string.CompareTo(item.m_macaddress_string);
            }

            /// <summary>
            /// Equality uses the MAC text only, while ordering also uses the name, so two items
            /// with the same MAC count as equal even if their names differ.
            /// </summary>
            public bool Equals(DeviceItem item)
            {
                return (m_macaddress_string.CompareTo(item.m_macaddress_string) == 0);
            }
        }
        #endregion // DeviceItem Class
        #region Public Properties
        bool m_is_searching;

        /// <summary>
        /// Whether or not we are currently searching for devices.
        /// Keeps multiple threads from trying to refresh list.
        /// </summary>
        public bool IsSearching
        {
            set
            {
                m_is_searching = value;
                OnPropertyChanged("IsSearching");
            }
            get { return m_is_searching; }
        }

        /// <summary>
        /// The list of discovered devices.
        /// </summary>
        public NotifyChangedList<DeviceItem> DeviceList { set; get; }
        public BluetoothEnrollmentModel Model { get; set; }
        
        public EmptyCommand SearchAgain { get; set; }

        #endregion // Public Properties
        #region Private Members

        BTPairingViewModel.ChangeToPairingDelegate changeToPairingDelegate = null;
        BTPairingViewModel.ChangeToSearchFailedDelegate changeToSearchFailedDelegate = null;
        /// <summary>
        /// Never filled or read here.
        /// </summary>
        Dictionary<string, DeviceItem> item_map = new Dictionary<string, DeviceItem>();

        #endregion
        #region Constructor(s)

        /// <summary>
        /// The starting devices are shown without filtering; a later search filters them through
        /// the model.
        /// </summary>
        public DeviceSelectionViewModel(BluetoothEnrollmentModel model, List<BluetoothDevice> devices, BTPairingViewModel.ChangeToPairingDelegate changeToPairing, BTPairingViewModel.ChangeToSearchFailedDelegate changeToSearchFailed)
        {
            this.Model = model;
            DeviceList = new NotifyChangedList<DeviceItem>();
            changeToPairingDelegate = changeToPairing;
            changeToSearchFailedDelegate = changeToSearchFailed;
            // Create Command objects that are bound in the XAML file, trigger events in the View Model
            SearchAgain = new EmptyCommand(OnSearchAgainClicked);

            // Initial mapping between displayed items and devices.
            foreach (BluetoothDevice device in devices)
            {
                DeviceItem item = new DeviceItem(device, this.changeToPairingDelegate);
                DeviceList.Add(item);
            }

            // An empty starting list goes straight to the search-failed step.
            updateDeviceList();
        }
        #endregion
        public string MakePhoneDiscoverableText
        {
            get
            {
                // Any phone type other than Android or iPhone gets an empty hint.
                switch (this.Model.PhoneType)
                {
                    case BluetoothEnrollmentModel.DeviceType.Android:
                        return Resources.BT_DeviceSelection_BodyText3_Android_Text;
                    case BluetoothEnrollmentModel.DeviceType.iPhone:
                        if (this.Model.Factor.SecurityEnrollmentType == Factors.SecurityEnrollmentType.Secure)
                        {
                            return Resources.BT_DeviceSelection_BodyText3_iPhoneSecureBT_Text;
                        }
                        else
                        {
                            return Resources.BT_DeviceSelection_BodyText3_iPhoneSoftBT_Text;
                        }
                    default:
                        return "";
                }
            }
        }

        #region Private Members
        /// <summary>
        /// async void, so an exception thrown after the await is not returned to the command
        /// caller.
        /// </summary>
        private async void OnSearchAgainClicked()
        {
            // Guards against a second click while a search is running; the check and set run on
            // the calling thread.
            if (IsSearching)
            {
                return; // ignore clicks if already searching.
            }

            // Search for devices to populate List (async)
            Diagnostics.Log("BluetoothSearch", Diagnostics.Severity.INFO, "Refreshing bluetooth device list.");
            IsSearching = true; // Shows "Searching for Devices" message
            Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Calling device search with engine name {Model.Factor.EngineName}");
            // The engine is disposed only after the list has been rebuilt from its devices.
            using (var btengine = new GetBluetoothDevices(WindowsIdentity.GetCurrent().User, Model.Factor.EngineName))
            {
                await btengine.ExecuteAsync();
                List<BluetoothDevice> foundDevices = Model.FilterDevices(btengine.Devices);
                Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, $"Engine found {btengine.Devices.Count()} devices.  {foundDevices.Count()} are relevant to this factor/deviceType");
                // The flag is cleared before the list is rebuilt, so a new click is accepted from
                // that point on.
                IsSearching = false;
                DeviceList.Clear();
                foreach (var device in foundDevices)
                {
                    DeviceItem item = new DeviceItem(device, this.changeToPairingDelegate);
                    // Contains and Remove go through Equals, so a repeated MAC address keeps only
                    // the last item found.
                    if (DeviceList.Contains(item))
                        DeviceList.Remove(item);
                    DeviceList.Add(item);
                }

                updateDeviceList();
            }
        }

        // Attempt to update the View's list of devices.
        private void updateDeviceList()
        {
            if (DeviceList.Count > 0)
            {
                // Sorted before notifying so the view shows the new order.
                DeviceList.Sort();
                Diagnostics.Log("BluetoothSearch", Diagnostics.Severity.INFO, "Displaying " + DeviceList.Count + " bluetooth devices.");

                // Tell View's ListBox to update.
                OnPropertyChanged("DeviceList");
                // Both the property and a collection reset are raised, since the same list object
                // is reused and a property change alone may not refresh it.
                DeviceList.OnCollectionChanged();
            }
            else // no devices found.
            {
                // With no devices found, the wizard moves to the search-failed step when that
                // delegate is set.
                if (changeToSearchFailedDelegate != null)
                {
                    changeToSearchFailedDelegate();
                }
            }
        }
        #endregion // Private Members
    }
}
