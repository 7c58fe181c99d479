/*
 * Feeds an expandable list with one group per connection type and, under each group, the ids of
 * the devices found on that connection, kept in step with DeviceManager events. Sub-IO nodes
 * create or remove groups, and other nodes add or remove ids in a group that already exists. Each
 * change is applied on the UI thread and followed by a list refresh. Row views look up the live
 * node in DeviceManager.Instance.Tree by connection type and id to draw its name, color and icon.
 * Clicking a row closes the open device through main.Device and asks DeviceManager to open the
 * chosen node. AppContext must be set before any event or view call, because all of them use main.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using WELVAVEX.Api;
using WELVAVEX.Api.Communication;

namespace WELVAVEX.Multimeter
{
	public class LeftMenu : BaseExpandableListAdapter
	{
		private static readonly Lazy<LeftMenu> instance = new Lazy<LeftMenu>(() => new LeftMenu());
		public static LeftMenu Instance { get { return instance.Value; } }

		private Main   main;
		/// <summary>
		/// Holds one entry per connection type, in the order their sub-IO nodes arrived, and the
		/// list position of an entry is its group position; devices holds an id list under each of
		/// these keys.
		/// </summary>
		private List<Connection>                      groups;
		private Dictionary<Connection, List<string>>  devices;
		/// <summary>
		/// Maps a recycled row view to the row it shows now, stored as {cpos, gpos}, with the child
		/// first. Entries go away when their view is collected.
		/// </summary>
		private ConditionalWeakTable<View, int[]>     rowPositions = new ConditionalWeakTable<View, int[]> ();

		public Main AppContext {
			get { return main;}
			set { main = value;}
		}

		public LeftMenu ()
		{
			groups  = new List<Connection> ();
			devices = new Dictionary<Connection, List<string>> ();

			DeviceManager.Instance.DeviceAdded += OnDeviceAdded;
			DeviceManager.Instance.DeviceRemoved += OnDeviceRemoved;
			DeviceManager.Instance.DeviceError += ErrorHandler;
			DeviceManager.Instance.DeviceOpened += OnDeviceOpened;
			DeviceManager.Instance.DeviceClosed += OnDeviceClosed;
		}

		public override Java.Lang.Object GetChild (int gpos, int cpos)
		{
			return null;
		}

		public override long GetChildId (int gpos, int cpos)
		{
			return cpos;
		}

		public override int GetChildrenCount (int gpos)
		{
			// Any group position outside the list, or a type with no id list, reports zero
			// children.
			if (groups.Count () == 0)
				return 0;
			if (gpos >= groups.Count ())
				return 0;
			if (!devices.ContainsKey (groups [gpos]))
				return 0;

			// An empty id list still reports one child, so the list can show the device_not_found
			// placeholder row. For example, 0 ids gives 1 row and 3 ids gives 3 rows.
			return (devices [groups [gpos]].Count () == 0) ? 1 : devices [groups[gpos]].Count ();
		}

		public override Java.Lang.Object GetGroup (int gpos)
		{
			return null;
		}

		public override long GetGroupId (int gpos)
		{
			return gpos;
		}

		public long GetGroupIdOf (Connection connection)
		{
			// Counts the entries before the first match, so a connection that is absent returns
			// groups.Count, which is not a valid group position.
			return groups.TakeWhile (x => x != connection).Count();
		}

		public override int GroupCount {
			get {
				return groups.Count();
			}
		}

		public override bool HasStableIds {
			get {
				return false;
			}
		}

		public override bool IsChildSelectable (int groupPosition, int childPosition)
		{
			return false;
		}

		public override View GetChildView (int gpos, int cpos, bool isLastChild,
			View convertView, ViewGroup parent)
		{
			var view = convertView;

			//nothing found
			if (cpos == 0 && devices[groups[gpos]].Count() == 0) {
				return main.LayoutInflater.Inflate (Resource.Layout.device_not_found, null);
			}

			// A view with the loading id is not a list_item row, so it is replaced rather than
			// reused.
			if(view == null || view.Id == Resource.Id.lms_loadingitem)
				view = main.LayoutInflater.Inflate (Resource.Layout.list_item, null);

			var node = DeviceManager.Instance.Tree.Iter().FirstOrDefault (x => 
				x.ConnectionType == groups [gpos] && devices[groups[gpos]][cpos] == x.Id);

			// The id is listed but the tree no longer has a matching node, so the row shows the
			// placeholder.
			if (node == null) {
				return main.LayoutInflater.Inflate (Resource.Layout.device_not_found, null);
			}

			var text = view.FindViewById<TextView> (Resource.Id.device_label);
			text.Text = node.Name;
			if (node.IsOpen)
				text.SetTextColor (Color.White);
			else
				text.SetTextColor (new Color(230, 226, 225));

			// The click handler is attached only to newly inflated views; it opens the row the view
			// shows now, which a reused view changes.
			rowPositions.AddOrUpdate (view, new int[] { cpos, gpos });
			if (convertView == null || convertView.Id == Resource.Id.lms_loadingitem) {
				view.Click += (sender, e) => {
					int[] position;
					rowPositions.TryGetValue (view, out position);
					OnClick (position[0], position[1]);
				};
			}

			SetIcon (view.FindViewById<ImageView> (Resource.Id.bullet), node.ConnectionType, node.IsOpen);

			return view;
		}

		public override View GetGroupView (int gpos, bool isExpanded,
			View convertView, ViewGroup parent)
		{
			var view = convertView;
			if (view == null) {
				view = main.LayoutInflater.Inflate (Resource.Layout.list_group, null);
			}

			// The group label comes from the sub-IO node of that type in the tree. If there is
			// none, the view is returned without being relabeled.
			var group = DeviceManager.Instance.Tree.Iter().FirstOrDefault (x => x.IsSubIO && (x.ConnectionType == groups[gpos]));
			if (group == null)
				return view;

			var text = view.FindViewById<TextView> (Resource.Id.lg_label);
			switch (group.ConnectionType) {
			case Connection.Usb:
				text.Text = main.GetString (Resource.String.connections_usb);
				break;
			case Connection.Bluetooth:
				text.Text = main.GetString (Resource.String.connections_bluetooth);
				break;
			case Connection.Lan:
				text.Text = main.GetString (Resource.String.connections_network);
				break;
			}

			// The progress bar is shown only while the group is expanded.
			var progress = view.FindViewById<ProgressBar> (Resource.Id.throber);
			if (isExpanded)
				progress.Visibility = ViewStates.Visible;
			else
				progress.Visibility = ViewStates.Invisible;

			return view;
		}

		public override void OnGroupExpanded (int gpos)
		{
			base.OnGroupExpanded (gpos);
			if (gpos >= groups.Count())
				return;
			// Expanding the Bluetooth group sets the Bluetooth IO State to true. OnGroupClick does
			// the same on a click that will expand the group.
			if (groups [gpos] == Connection.Bluetooth)
				AndroidBluetoothIO.GetInstance.State = true;
		}

		public override void OnGroupCollapsed (int gpos)
		{
			base.OnGroupCollapsed (gpos);
		}

		public void OnGroupClick(ExpandableListView.GroupClickEventArgs e, bool isExpanded)
		{
			var view = e.ClickedView;
			// isExpanded is the state before the click, so an unexpanded group shows the progress
			// bar and an expanded one hides it.
			if (!isExpanded) {
				if (groups [e.GroupPosition] == Connection.Bluetooth)
					AndroidBluetoothIO.GetInstance.State = true;

				view.FindViewById <ProgressBar> (Resource.Id.throber).Visibility = ViewStates.Visible;
			}else if (isExpanded) {
				view.FindViewById <ProgressBar> (Resource.Id.throber).Visibility = ViewStates.Invisible;
			}
		}

		public void OnClick(int cpos, int gpos)
		{
			var id = devices[groups[gpos]][cpos];
			var node = DeviceManager.Instance.Tree.Iter ().FirstOrDefault (x => 
				x.ConnectionType == groups [gpos] && id == x.Id);

			var con = main.FindViewById<SwipeContainer> (Resource.Id.controls);
			// A click acts only while the controls container is visible and the device is not
			// being shared.
			if (con.IsShown && !main.Device.Sharing) {
				if (main.Device.IsConnected) {
					Preferences.Save (main);
					// Clicking the device that is already open, on the same port, purges it:
					// Stop(true) clears CurrentCASSY once the close event arrives. A forced search
					// then restarts, and nothing is reopened.
					if (node.HasSameConnectionPort (main.Device.CurrentCASSY.node)) {
						main.Device.Stop (true);
						StartSearch (force:true);
						return;
					} else {
						main.Device.Stop ();
					}
				}
				StopSearch ();
				main.ConnectDialog.Show ();
				// ThreadedDevice's DeviceOpened handler dismisses the connect dialog once the
				// device answers or the polling times out.
				DeviceManager.Instance.InvokeEvent (DeviceManager.Event.OpenDevice, node);
			}
		}
		
		public void OnDeviceAdded(object sender, DeviceNode node)
		{
			// Device events can arrive off the UI thread, so the lists the adapter reads are changed
			// and the adapter is notified on the UI thread.
			main.RunOnUiThread (() => {
				if (node.IsSubIO) {
					if (groups.Contains (node.ConnectionType))
						return;
					// A sub-IO node opens a group for its connection type; a duplicate is ignored.
					groups.Add (node.ConnectionType);
					devices.Add (node.ConnectionType, new List<string> ());
				}else {
					// A device whose connection type has no group yet is dropped, so its sub-IO
					// node must be added first.
					if (groups.Contains (node.ConnectionType)) {
						var ids = devices [node.ConnectionType];
						if (!ids.Contains(node.Id))
							ids.Add(node.Id);
					}
				}
				// Both notifications are raised, so the list rebuilds its views as well as
				// refreshing their contents.
				NotifyDataSetChanged ();
				NotifyDataSetInvalidated ();
			});
		}

		public void OnDeviceRemoved(object sender, DeviceNode node)
		{
			main.RunOnUiThread (() => {
				List<string> ids;
				devices.TryGetValue (node.ConnectionType, out ids);
				// Removing a sub-IO node drops its group and every id under it.
				if (node.IsSubIO) {
					if (!groups.Contains (node.ConnectionType))
						return;
					groups.Remove (node.ConnectionType);
					devices.Remove (node.ConnectionType);
				}else {
					if (ids != null && ids.Contains (node.Id)) {
						ids.Remove (node.Id);
						//Disconnect if the removed device is currently open
						if(main.Device.CurrentCASSY != null && main.Device.CurrentCASSY.node.Id == node.Id && main.Device.CurrentCASSY.node.IsLocalDev) {
							main.Device.Stop();
						}
					}
				}
				NotifyDataSetChanged ();
				NotifyDataSetInvalidated ();
			});
		}

		public void OnDeviceOpened(object sender, DeviceNode node)
		{
			main.RunOnUiThread (() => {
				NotifyDataSetChanged ();
				NotifyDataSetInvalidated ();
			});
		}

		public void OnDeviceClosed(object sender, DeviceNode node)
		{
			main.RunOnUiThread (() => {
				NotifyDataSetChanged ();
				NotifyDataSetInvalidated ();
			});
		}

		public void ErrorHandler(object sender, CommunicationException ex)
		{
			main.RunOnUiThread (() => {
				// After a communication error, every device that is not open is cleared, along
				// with every network device, and the search restarts from scratch.
				DeviceManager.Instance.RemoveAllDevices (x => !x.IsOpen || x.IsNetworkDev);
				NotifyDataSetChanged ();
				NotifyDataSetInvalidated ();
				StopSearch ();
				StartSearch ();
			});
		}

		/// <summary>
		/// With a non-LAN device open, measurement is suspended and the search starts. With a LAN
		/// device open, the search starts only when forced. With no device, the search always
		/// starts.
		/// </summary>
		public void StartSearch(bool force = false)
		{
			if (main.Device.CurrentCASSY != null && main.Device.CurrentCASSY.node.ConnectionType != Connection.Lan) {
				main.Device.Suspend ();
				DeviceManager.Instance.InvokeEvent(DeviceManager.Event.StartDeviceSearch, null);
			}else if(main.Device.CurrentCASSY == null || force){
				DeviceManager.Instance.InvokeEvent(DeviceManager.Event.StartDeviceSearch, null);
			}
		}

		/// <summary>
		/// Resume restarts measuring only when a device is connected and not shared, so calling it
		/// with no device is harmless.
		/// </summary>
		public void StopSearch(bool removeDevices = false)
		{
			DeviceManager.Instance.InvokeEvent(DeviceManager.Event.StopDeviceSearch, null);
			//when there is no cassy connected after stopping the search return to normal measurement.
			main.Device.Resume ();
			//Purge all unconnected Devices
			if(removeDevices)
				DeviceManager.Instance.RemoveAllDevices (x => !x.IsOpen);
		}

		/// <summary>
		/// A null icon or an unknown connection type leaves the icon unchanged.
		/// </summary>
		private void SetIcon(ImageView icon, Connection connection, bool isConnected) {
			if (icon == null)
				return;

			switch (connection) {
				case Connection.Bluetooth:
					icon.SetImageResource (isConnected ? Resource.Drawable.ic_connected_bt : Resource.Drawable.ic_disconnected_bt);
					break;
				case Connection.Usb:
					icon.SetImageResource (isConnected ? Resource.Drawable.ic_connected_usb : Resource.Drawable.ic_disconnected_usb);
					break;
				case Connection.Lan:
					icon.SetImageResource (isConnected ? Resource.Drawable.ic_connected_wifi : Resource.Drawable.ic_disconnected_wifi);
					break;
				default:
					break;
			}
		}
	}
}
