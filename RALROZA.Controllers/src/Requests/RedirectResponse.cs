/*
 * A response that points the front end to another URL, carrying data for it.
 */
using System;

namespace RALROZA.Controllers.Requests
{
public class RedirectResponse : Response, IRedirectResponse
{
public RedirectResponse(String sequence, String url) : base(sequence, url) { }
public string RedirectUrl { get; set; }

public object RedirectData { get; set; }
}
}
