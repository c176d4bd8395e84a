/*
 * Converts requests and responses to and from JSON strings with Newtonsoft.Json. The deserialize
 * overloads cast their object argument to string, so callers must pass a string. The typed
 * overload builds an instance of requestType and casts it to Request. SerializeResponse returns
 * the response object unchanged when shouldSerialize is false, and otherwise its JSON text.
 */
using System;
using Newtonsoft.Json;
using RALROZA.Controllers.Interfaces;
using RALROZA.Controllers.Requests;
using RALROZA.Interfaces;

namespace RALROZA.Controllers
{
    public class JsonRequestSerializer : IRequestSerializer
    {
        public Request DeserializeRequest(object serializedRequest)
        {
            return JsonConvert.DeserializeObject<Request>((string)serializedRequest);
        }

        public Request DeserializeRequest(object serializedRequest, Type requestType)
        {
            return (Request)JsonConvert.DeserializeObject((string)serializedRequest, requestType);
        }

        public string SerializeRequest(IRequest request)
        {
            return JsonConvert.SerializeObject(request);
        }

        public object SerializeResponse(IResponse response, bool shouldSerialize)
        {
            if (!shouldSerialize)
            {
                return response;
            }

            return JsonConvert.SerializeObject(response);
        }
    }
}
