/*
 * Response carrying one Guid user reference and nothing else.
 */
using RALROZA.Model.Interfaces.Configuration;
using System;

namespace RALROZA.Controllers.DTO.Library
{
    public class GetUserRefR
    {
        public Guid UserRef { get; set; }
    }
}
