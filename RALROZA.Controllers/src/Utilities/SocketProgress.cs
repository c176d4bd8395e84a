/*
 * Adapts a Socket to IProgress, so each reported value is sent over the socket with a success
 * status.
 */
using RALROZA.Controllers.Routing;
using RALROZA.Utility.Enums;
using System;

namespace RALROZA.Controllers.Utilities {
	public class SocketProgress<T> : IProgress<T> {
		private Socket socket;

		public SocketProgress(Socket socket) {
			this.socket = socket;
		}

		public void Report(T value) {
			socket.Send(value, Status.Success);
		}
	}
	
}
