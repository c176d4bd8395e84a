using System;
using System.Collections.Generic;

namespace RALROZA.Common.Professor
{
	/// <summary>
	/// A question to the professor chat: the conversation so far, the model to answer with and the
	/// title the answer must come from.
	/// </summary>
	public interface IChatRequest
	{
		Guid Id { get; }

		ICogniAIModel Model { get; }

		IEnumerable<IChatMessage> Messages { get; }

		ICogniAITitle Title { get; }
	}
}
