/*
 * Fallback key provider: logs a console warning and returns a fixed non-empty string for any path.
 */
using System;

namespace RALROZA.Controllers.Utilities {
	public class EmptyCK : RALROZA.Interfaces.ICK {
		public string GetPlatformString(string path) {
			Console.WriteLine("USING EMPTYCK PROVIDER. CREATE A VALID CK IMPLEMENTATION FOR THIS PLATFORM.");
			return "arbitraryText";
		}
	}
}
