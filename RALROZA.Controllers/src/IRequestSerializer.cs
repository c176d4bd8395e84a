/*
 * Declares two-way conversion between serialized forms and request and response objects. Two
 * DeserializeRequest overloads take an untyped input, and one of them also takes an explicit
 * request data Type. SerializeResponse has a shouldSerialize switch and returns an object, while
 * SerializeRequest returns a string.
 */
namespace RALROZA.Controllers;

using RALROZA.Controllers.Requests;
using RALROZA.Interfaces;

using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public interface IRequestSerializer
{
    Request DeserializeRequest(
        object serializedRequest,
        Type requestDataType);

    object SerializeResponse(
        IResponse response,
        bool shouldSerialize);

    Request DeserializeRequest(
        object serializedRequest);

    string SerializeRequest(
        RALROZA.Controllers.Interfaces.IRequest request);
}
