/*
 * Keeps a message channel alive by sending a PING query after sec seconds with no incoming
 * messages. The one-shot timer runs only while the channel is READY. Any received message restarts
 * the countdown, and each ping arms a new timer.
 */
using System;
using System.Timers;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.ServiceModel.MsgBus
{
	public class MessagePinger
	{
		private static readonly ILogger logger = Logger.GetLogger<MessagePinger>();
		private Timer timer;
		private MessageChannel channel;
		int timerIntervalSec;

		public MessagePinger(MessageChannel channel, int intervalSec)
		{
			this.channel = channel;
			this.timerIntervalSec = intervalSec;

			createTimer();

			channel.OnState += channel_OnState;

			channel.OnMessage += channel_OnMessage;

			if (channel.State == ModuleState.READY) timer.Start();
		}

		void timer_Elapsed(object sender, ElapsedEventArgs arg)
		{
			try
			{
				if (channel.State != ModuleState.READY) return;
				channel.Send(MessageBuilder.CreateQuery(0, 0, ServiceCommand.PING));
				// AutoReset is false, so a new timer has to be armed after each ping to keep
				// pinging.
				createTimer();
				timer.Start();
			}
			catch (SOLRENEX.ServiceModel.IO.TransportException)
			{
				// cant write into port, ignoring
				logger.Info("Detected disconnection");
			}
			catch (Exception e)
			{
				logger.Error(e.Message + ", channel name: " + channel.Name);
			}
		}

		void channel_OnMessage(Message message)
		{
			// Cancel pinging, start again
			timer.Stop();
			// Stopping and then starting restarts the full interval, so a ping goes out only after
			// a quiet period.
			timer.Start();
		}

		void channel_OnState(IModule module, ModuleState state)
		{
			if (state == ModuleState.READY) timer.Start();
			else timer.Stop();

		}

		void createTimer()
		{
			// Seconds are turned into milliseconds, for example 5 becomes 5000.
			timer = new Timer(timerIntervalSec * 1000);
			timer.AutoReset = false;

			timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
		}

	}
}
