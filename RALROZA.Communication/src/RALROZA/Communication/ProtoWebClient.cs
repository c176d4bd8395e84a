/*
 * Extension methods that carry protobuf-net messages over any WebClient. An object is serialized
 * into a byte array and posted with UploadData. A byte response is then read back into a typed
 * object. The caller chooses the client, so the timeout and headers come from that instance.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using ProtoBuf;
using RALROZA.Common;

namespace RALROZA.Communication
{
	/// <summary>
	///     This PHOR Module extension class will be responsible for helping 
	///     clients communicate with the server.
	/// </summary>
	public static class ProtoWebClient
	{
		public static ILogManager logger;
		public static void UploadProto(this WebClient client,string address, Object obj)
		{
			byte[] bytes;
			using (MemoryStream ms = new MemoryStream())
			{
				// NonGeneric serialization uses the runtime type of obj, so that type must be a
				// protobuf contract.
				Serializer.NonGeneric.Serialize(ms, obj);
				bytes = ms.ToArray();
			}
			client.UploadData(address, bytes);
			bytes = null;
		}
		public static T UploadProto<T>(this WebClient client ,string address, Object obj)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				Serializer.NonGeneric.Serialize(ms, obj);
				// The server's reply must be the serialized form of a T, because it is parsed
				// straight into one.
				using (MemoryStream itemtoreturn = new MemoryStream(client.UploadData(address, ms.ToArray())))
				{
					return Serializer.Deserialize<T>(itemtoreturn);
				}
			}

		}
		public static T DownloadProto<T>(this WebClient client,string address)
		{
			using (MemoryStream ms = new MemoryStream(client.DownloadData(address)))
			{
				// The whole response is buffered in memory before it is parsed.
				return Serializer.Deserialize<T>(ms);
			}
		}
	}
}
