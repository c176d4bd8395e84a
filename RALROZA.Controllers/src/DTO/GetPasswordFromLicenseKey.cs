/*
 * Request and response for looking up a password by a Guid license key; the response returns the
 * password with a StatusCode.
 */
using Common.Communication;
using RALROZA.Common;
using System;

namespace RALROZA.Controllers.DTO
{
    public class GetPasswordFromLicenseKey
    {
        public Guid LicenseKey { get; set; }
    }

    public class GetPasswordFromLicenseKeyR
    {
        public string Password { get; set; }

        public StatusCode Status { get; set; }
    }
}
