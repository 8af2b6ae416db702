/*
 * A module that dispatches and sources messages of type T over a Transport; Query takes a message
 * and a timeout, and IsAnswer pairs a query with an answer.
 */
using SOLRENEX.ServiceModel.IO;
using System;

namespace SOLRENEX.ServiceModel
{	
	public interface IProcessor<T> : IModule, IDispatcher<T>, ISource<T>
	{
		ITransport Transport { get; }

		bool IsAnswer(T query, T answer);

		T Query(T message, TimeSpan timeout);
	}
}
