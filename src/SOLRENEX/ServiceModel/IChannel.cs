/*
 * A channel combines a module's lifetime, one-way sending, ISource events and request-answer
 * queries over a transport.
 */
using System;
using SOLRENEX.ServiceModel.IO;

namespace SOLRENEX.ServiceModel
{
	public interface IDispatcher<T>
	{
		void Send(T message);
	}

	public interface IChannel<T> : IModule, IDispatcher<T>, ISource<T>
	{
		ITransport Transport { get; }

		T Query(T message);

		T Query(T message, TimeSpan timeout);
	}
}
