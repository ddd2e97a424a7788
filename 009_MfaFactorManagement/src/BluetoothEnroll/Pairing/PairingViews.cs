/*
 * Holds the view models behind the Bluetooth pairing screens. Most of them wrap an adapter device
 * and show its name. The passkey and number-confirmation models finish a task and call a callback
 * when the user accepts or rejects the code. Device selection turns the found devices into sorted,
 * clickable items, can run a fresh search through the adapter, and calls the search-failed
 * callback when no device is left. Moving between screens is done only through callbacks of
 * `BTPairingViewModel`, which the constructors receive.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System.Security.Principal;

namespace MfaFactorManagement.BluetoothEnroll.Pairing
{
	#region ViewModels
	internal class DevicePairedViewModel : PairingBaseViewModel
	{
		GALDEZO.MFA.Adapter.BluetoothDevice device;

		public string DeviceName
		{
			get { return device.name; }
			// Anything assigned here is dropped, so the name always comes from the wrapped device.
			set { }
		}

		public DevicePairedViewModel(GALDEZO.MFA.Adapter.BluetoothDevice dev)
		{
			device = dev;
		}
	}

	internal class PairingPasskeyViewModel : PairingBaseViewModel
	{
		public string DeviceName { get; set; }
		public string Code { get; set; }

		public EmptyCommand AcceptPin { get; set; }
		public EmptyCommand RejectPin { get; set; }

		/// <summary>
		/// Only the first accept or reject sets this result, because `TrySetResult` ignores later
		/// calls. The callback `del` still runs on every click.
		/// </summary>
		TaskCompletionSource<bool> _pinConfirmationTask = new TaskCompletionSource<bool>();
		public Task<bool> PinConfirmationTask { get { return _pinConfirmationTask.Task; } }

		public PairingPasskeyViewModel(GALDEZO.MFA.Adapter.BluetoothDevice device, string code, BTPairingViewModel.ConfirmCodeDelegate del)
		{
			DeviceName = device.name;
			Code = code;
			// Each command completes the awaitable task and also passes the same answer to the
			// pairing callback.
			this.AcceptPin = new EmptyCommand(() => {_pinConfirmationTask.TrySetResult(true); del(true);}, null);
			this.RejectPin = new EmptyCommand(() => {_pinConfirmationTask.TrySetResult(false); del(false);}, null);
			OnPropertyChanged("IsCodeReady");
			OnPropertyChanged("Code");
		}
	}

	internal class WaitDuringPairingViewModel : PairingBaseViewModel
	{
		GALDEZO.MFA.Adapter.BluetoothDevice device;

		public string DeviceName
		{
			get { return device.name; }
			set { }
		}

		public WaitDuringPairingViewModel(GALDEZO.MFA.Adapter.BluetoothDevice device)
		{
			this.device = device;
			// Puts the device name into the localized waiting text. The second constructor takes
			// the text as given instead.
			WaitingText = String.Format(Properties.Resources.BT_WaitForPairingNumber_BodyText1_Text, DeviceName);
		}

		public WaitDuringPairingViewModel(GALDEZO.MFA.Adapter.BluetoothDevice device, string waitingMessage)
		{
			this.device = device;
			WaitingText = waitingMessage;
		}

		public string WaitingText { get; set; }
	}

	internal class WaitingForSuccessViewModel : PairingBaseViewModel
	{
		GALDEZO.MFA.Adapter.BluetoothDevice device;

		public string DeviceName
		{
			get { return device.name; }
			set { }
		}

		public WaitingForSuccessViewModel(GALDEZO.MFA.Adapter.BluetoothDevice device)
		{
			this.device = device;
		}
	}

	internal class PairingNumberViewModel : PairingBaseViewModel
	{
		GALDEZO.MFA.Adapter.BluetoothDevice device;
		string code;
		public string Code
		{
			get { return code; }
			set { }
		}
		public string DeviceName
		{
			get { return device.name; }
			set { }
		}

		public EmptyCommand AcceptPin { get; set; }
		public EmptyCommand RejectPin { get; set; }
	
		TaskCompletionSource<bool> _pinConfirmationTask = new TaskCompletionSource<bool>();
		public Task<bool> PinConfirmationTask { get { return _pinConfirmationTask.Task; } }

		public PairingNumberViewModel(GALDEZO.MFA.Adapter.BluetoothDevice device, ulong pin, BTPairingViewModel.ConfirmCodeDelegate del)
		{
			this.device = device;
			// Pads the PIN to six digits with leading zeros, so 4821 becomes "004821". An
			// alignment of 0 adds no spaces, and a value above 999999 keeps all its digits.
			this.code = String.Format("{0,0:000000}", pin);
			this.AcceptPin = new EmptyCommand(() => { _pinConfirmationTask.TrySetResult(true); del(true); }, null);
			this.RejectPin = new EmptyCommand(() => { _pinConfirmationTask.TrySetResult(false); del(false); }, null);
			OnPropertyChanged("IsCodeReady");
			OnPropertyChanged("Code");
		}
	}

	internal class BluetoothSearchFailedViewModel : PairingBaseViewModel
	{
		/// <summary>
		/// Kept so the search-again command can go back to the searching state.
		/// </summary>
		BTPairingViewModel.ReturnToSearchingDelegate returnToSearchingDelegate;

		public BluetoothSearchFailedViewModel(BTPairingViewModel.ReturnToSearchingDelegate returnToSearching)
		{
			returnToSearchingDelegate = returnToSearching;
			SearchAgain = new EmptyCommand(() =>
			{
				returnToSearchingDelegate();
			}, null);
		}

		public EmptyCommand SearchAgain { get; set; }
	}

	internal class PairingBaseViewModel : ViewModelBase
	{
		public PairingBaseViewModel()
		{
		}
	}

	internal class DeviceSelectionViewModel : PairingBaseViewModel
	{
		/// <summary>
		/// Adding to or removing from this list raises no event. Callers must call
		/// `OnCollectionChanged` after a batch of edits so bindings refresh.
		/// </summary>
		public class NotifyChangedList<T> : List<T>, INotifyCollectionChanged
		{
			public event NotifyCollectionChangedEventHandler CollectionChanged;

			public void OnCollectionChanged()
			{
				if (CollectionChanged != null)
				{
					CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)); //Reset collection because we changed the whole thing and aren't sure nothing else is going on
				}
			}
		}

		/// <summary>
		/// Items sort by name and then by MAC string, but they are equal only by MAC string.
		/// Because of this, `List.Contains` and `Remove` treat two devices with the same MAC as one
		/// item, even when their names differ.
		/// </summary>
		public class DeviceItem : ViewModelBase, IComparable<DeviceItem>, IEquatable<DeviceItem>
		{
			private GALDEZO.MFA.Adapter.BluetoothDevice m_bd;
			private BTPairingViewModel.ChangeToPairingDelegate m_change_to_pairing;
			private string m_macaddress_string;
			public EmptyCommand Chosen { get; set; }
			public string Name { get { return m_bd.name; } }
			public Boolean Paired {
				get { return m_bd.is_paired; }
				set { m_bd.is_paired = value; OnPropertyChanged("Paired"); }
			}
			public GALDEZO.MFA.Adapter.BluetoothDeviceType BluetoothDeviceType { get { return m_bd.device_type; } }
			/// <summary>
			/// The setter does nothing, so the text always comes from the MAC string built in the
			/// constructor.
			/// </summary>
			public string ToolTipText { get { return "Mac Address: " + m_macaddress_string; } set { } }

			public DeviceItem(GALDEZO.MFA.Adapter.BluetoothDevice bd, BTPairingViewModel.ChangeToPairingDelegate changeToPairing)
			{
				m_bd = bd;
				m_change_to_pairing = changeToPairing;
				Chosen = new EmptyCommand(on_chosen, null);
				// Writes the first six address bytes as upper-case hex joined by colons, so 0x0A,
				// 0x1B, 0x2C, 0x3D, 0x4E, 0x5F gives "0A:1B:2C:3D:4E:5F". The address must have at
				// least six bytes, or this line throws.
				m_macaddress_string = string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", m_bd.mac_address[0], m_bd.mac_address[1], m_bd.mac_address[2], m_bd.mac_address[3], m_bd.mac_address[4], m_bd.mac_address[5]);
			}

			private void on_chosen ()
			{
				// Picking an item hands its device to the pairing callback.
				m_change_to_pairing(m_bd);
			}

			public int CompareTo(DeviceItem item)
			{
				// Uses culture-aware string comparison. Two items named "Phone" fall through to
				// the MAC string, so "0A:…" sorts before "1B:…".
				int compareResult = Name.CompareTo(item.Name);
				if (compareResult != 0)
					return compareResult;
				return m_macaddress_string.CompareTo(item.m_macaddress_string);
			}

			public bool Equals(DeviceItem item)
			{
				return m_macaddress_string.CompareTo(item.m_macaddress_string) == 0;
			}
		}

		private Dictionary<string, DeviceItem> item_map = new Dictionary<string, DeviceItem>();

		bool m_is_searching;
		public bool IsSearching
		{
			get { return m_is_searching;  }
			set
			{
				m_is_searching = value;
				OnPropertyChanged("IsSearching");
			}
		}

		BTPairingViewModel.ChangeToPairingDelegate changeToPairingDelegate;
		BTPairingViewModel.ChangeToSearchFailedDelegate changeToSearchFailedDelegate; 

		public NotifyChangedList<DeviceItem> DeviceList { get; set; }
		public Model.BluetoothEnrollmentModel Model { get; set; }

		public DeviceSelectionViewModel(Model.BluetoothEnrollmentModel model, List<GALDEZO.MFA.Adapter.BluetoothDevice> devices, BTPairingViewModel.ChangeToPairingDelegate changeToPairing, BTPairingViewModel.ChangeToSearchFailedDelegate changeToSearchFailed)
		{
			this.Model = model;
			DeviceList = new NotifyChangedList<DeviceItem>();
			changeToPairingDelegate = changeToPairing;
			changeToSearchFailedDelegate = changeToSearchFailed;
			SearchAgain = new EmptyCommand(OnSearchAgainClicked, null);

			//Make a copy of the list so that we calculate equals and compare on these objects not the objects owned by the model
			foreach (GALDEZO.MFA.Adapter.BluetoothDevice dev in devices)
			{
				DeviceItem newitem = new DeviceItem(dev, changeToPairingDelegate);
				DeviceList.Add(newitem);
			}
			// Sorts the initial list, or moves straight to the search-failed screen if no devices
			// were passed in.
			updateDeviceList();
		}

		public string MakePhoneDiscoverableText
		{
			get
			{
				// Phone types other than Android and iPhone fall through and get an empty string.
				switch (Model.PhoneType)
				{
					case MfaFactorManagement.Model.BluetoothEnrollmentModel.DeviceType.Android:
						return Properties.Resources.BT_DeviceSelection_BodyText3_Android_Text;
					case MfaFactorManagement.Model.BluetoothEnrollmentModel.DeviceType.iPhone:
						if (Model.Factor.SecurityEnrollmentType == SecurityEnrollmentType.Secure)
						{
							return Properties.Resources.BT_DeviceSelection_BodyText3_iPhoneSecureBT_Text;
						}
						else
						{
							return Properties.Resources.BT_DeviceSelection_BodyText3_iPhoneSoftBT_Text;
						}									
				}
				return "";
			}
		}

		/// <summary>
		/// Stops a second click while a search is running. The flag is set before the first await,
		/// so a repeat click on the UI thread sees it.
		/// </summary>
		private async void OnSearchAgainClicked()
		{
			if (IsSearching)
				return;

			Diagnostics.Log("BluetoothSearch", Diagnostics.Severity.INFO, "Refreshing bluetooth device list.");
			IsSearching = true;
			Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, String.Format("Calling device search with engine name {0}", Model.Factor.EngineName));
			// Searches as the current Windows user's security identifier, for this factor's
			// engine.
			using (var action = new GALDEZO.MFA.Adapter.GetBluetoothDevices(WindowsIdentity.GetCurrent().User, Model.Factor.EngineName))
			{
				await action.ExecuteAsync();
				List<GALDEZO.MFA.Adapter.BluetoothDevice> newDeviceList = Model.FilterDevices(action.Devices);
				Diagnostics.Log("BTPairing", Diagnostics.Severity.INFO, String.Format("Engine found {0} devices.  {1} are relevant to this factor/deviceType", action.Devices.Count(), newDeviceList.Count()));
				// Searching is cleared before the list is rebuilt, so the indicator stops even
				// when the search-failed screen comes next.
				IsSearching = false;

				// Replaces all items instead of merging. This is why the list raises a reset event
				// later instead of per-item events.
				DeviceList.Clear();
				foreach (GALDEZO.MFA.Adapter.BluetoothDevice dev in newDeviceList)
				{
					DeviceItem newitem = new DeviceItem(dev, changeToPairingDelegate);
					// If two results share a MAC address, the earlier item is removed and the
					// later one is added, so the last one found wins.
					if (DeviceList.Contains(newitem))
					{
						DeviceList.Remove(newitem);
					}
					DeviceList.Add(newitem);
				}
				updateDeviceList();
			}
		}

		/// <summary>
		/// For a non-empty list it sorts through `CompareTo`, then raises both the property change
		/// and the reset event. For an empty list it calls the search-failed callback, if one was
		/// supplied.
		/// </summary>
		private void updateDeviceList()
		{
			if (DeviceList.Count > 0)
			{
				DeviceList.Sort();
				Diagnostics.Log("BluetoothSearch", Diagnostics.Severity.INFO, "Displaying " + DeviceList.Count + " bluetooth devices.");
				OnPropertyChanged("DeviceList");
				DeviceList.OnCollectionChanged();
			}
			else
			{
				if (changeToSearchFailedDelegate != null)
				{
					// An empty list leaves this screen instead of showing an empty device list.
					changeToSearchFailedDelegate();
				}
			}
		}

		public EmptyCommand SearchAgain { get; set; }
	}

	/// <summary>
	/// Has no state of its own; it only gives the searching screen a distinct type.
	/// </summary>
	internal class SearchingForDevicesViewModel : PairingBaseViewModel
	{

	}
	#endregion

}
