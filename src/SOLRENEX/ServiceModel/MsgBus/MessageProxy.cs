/*
 * Turns calls on an interface T into request messages over a channel. Invoke takes the called
 * method's FuncID as the command, sends the call arguments as a query, and waits for the reply
 * through channel.Query. From the reply payload it rebuilds the return value first and then each
 * out or ref parameter in declaration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Reflection;
using SOLRENEX.Utils.Extensions;
using System.Runtime.Remoting.Proxies;

namespace SOLRENEX.ServiceModel.MsgBus
{
	public class MessageProxy<T> : RealProxy
	{
		private IChannel<Message> channel;
		private int channelID;
		private int serviceID;
		public MessageProxy(IChannel<Message> channel, int serviceID, int channelID)
			: base(typeof(T))
		{
			this.channel = channel;
			this.serviceID = serviceID;
			this.channelID = channelID;
		}

		public override IMessage Invoke(IMessage msg)
		{
			if(channel.State != ModuleState.READY) throw new Exception("Channel not opened");
			var methodMsg = (IMethodCallMessage)msg;
			var method = ReflectionExtension.GetMethodFrom<T>(methodMsg);
			var funcID = ReflectionExtension.GetAttribute<FuncIDAttribute>(method).ID;
			var msgSend = MessageBuilder.CreateQuery(serviceID, channelID, funcID, methodMsg.Args);
			var answer = channel.Query(msgSend);
			// A reply whose error is not OK becomes an ErrorException, with the first payload item
			// used as its text.
			if (answer.Error != ErrorCode.OK) throw new ErrorException(answer.Error,
				"Command: {0} - {1}", answer.Command, answer.GetParam<string>(0));
			// The payload is read in order: for int F(int a, out string b), a reply of [7, "x"]
			// gives a return value of 7 and b = "x".
			var ret = new Queue<object>(answer.Payload);
			object mret = null;
			if (method.ReturnType != typeof(void))
			{
				mret = ReadObject(method.ReturnType, ret);
			}

			var paramInfo = method.GetParameters();
			var outParm = new List<object>();
			foreach (var pi in paramInfo)
			{
				if (pi.IsOut || pi.ParameterType.IsByRef)
				{
					var value = ReadObject(pi.ParameterType, ret);
					outParm.Add(value);
				}
				else
				{
					// Ordinary parameters get a null slot so that the out-argument array lines up
					// with the parameter list.
					outParm.Add(null);
				}
			}

			return new ReturnMessage(
			 mret,
			 outParm.ToArray(),
			 outParm.Count,
			 methodMsg.LogicalCallContext,
			 methodMsg);
		}
		private object ReadObject(Type type, Queue<object> data)
		{
			// For ref and out parameters the element type is read, not the reference type.
			if (type.IsByRef) type = type.GetElementType();
			if (type.IsEnum) return Enum.ToObject(type, data.Dequeue());
			if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal))
			{
				return Convert.ChangeType(data.Dequeue(), type);
			}
			// Any other type is built by its constructor that takes the queue, and that
			// constructor takes its own items from the queue.
			var constructor = type.GetConstructor(new Type[] { typeof(Queue<object>) });
			if (constructor == null) throw new Exception("Missing constructor for initialize from objet[] data, ref int index");
			var prms = new object[] { data };
			return constructor.Invoke(prms);
		}
	}

	/// <summary>
	/// Marks an interface method with its command number, set as a named argument, for example
	/// [FuncID(ID = 3)].
	/// </summary>
	public class FuncIDAttribute : Attribute
	{
		public int ID { get; set; }
		public FuncIDAttribute()
		{
		}
	}
}
