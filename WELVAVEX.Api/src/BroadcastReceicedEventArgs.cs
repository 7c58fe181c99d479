/*
 * Event data that carries the RemoteCASSY given at construction and returns that same reference.
 */
using System;
using WELVAVEX.Api.IOs;

namespace WELVAVEX.Api {
	public class BroadcastReceicedEventArgs : EventArgs {
		RemoteCASSY remoteCASSY;
		public RemoteCASSY RemoteCASSY {
			get { return remoteCASSY; }
		}

		public BroadcastReceicedEventArgs(RemoteCASSY cassy) {
			remoteCASSY = cassy;
		}
	}
}
