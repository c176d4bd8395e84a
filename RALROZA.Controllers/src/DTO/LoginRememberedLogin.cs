/*
 * Request holds a public UserID field; the response returns a StatusCode and a session Guid.
 */
using Common.Communication;
using RALROZA.Common;
using System;

namespace RALROZA.Controllers.DTO
{
	public class LoginRememberedLogin
	{
		public int UserID;
	}

	public class LoginRememberedLoginR
	{
		public StatusCode Result { get; set; }

		public Guid Session { get; set; }

	}
}
