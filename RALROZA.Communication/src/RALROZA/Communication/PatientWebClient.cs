/*
 * Gives every request this WebClient creates a 1,200,000 millisecond timeout, so a call may run
 * twenty minutes before it fails.
 */
using System;
using System.Net;

namespace RALROZA.Communication
{
	/// <summary>
	///     Class used for commincating with the local host.
	/// </summary>
	internal class PatientWebClient : WebClient
	{
		protected override WebRequest GetWebRequest(Uri uri)
		{
			WebRequest w = base.GetWebRequest(uri);
			w.Timeout = 1200000; //20 minutes
			return w;
		}
	}
}
