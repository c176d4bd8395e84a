/*
 * Socket connector that discards every response and reports failure by returning false.
 */
using RALROZA.Interfaces;

namespace RALROZA.Controllers.Utilities {
	public class FakeSocketConnector : ISocketConnector {
		public bool Send(ISocketResponse response) {
			return false;
		}
	}
}
