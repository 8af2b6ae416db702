/*
 * Wraps a bus channel that an IDetector finds. Start launches a long-running Detect task that
 * calls Find until it returns a channel, and sets InitError after each miss and then waits up to 5
 * s. A found channel is attached, its messages are forwarded through OnMessage, and the state
 * becomes Ready. Stop stops and drops the channel and wakes a waiting Detect. Query and Send go to
 * the attached channel and throw TimeoutException while none is attached.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SOLRENEX.Hardware.Common;
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;

namespace SOLRENEX.Hardware.Byte7
{
    /// <summary>
    /// The Byte7 bus: finds it through the detector (InitError while not found, again every 5 s),
    /// then is Ready and passes the commands to it
    /// </summary>
    public class Byte7Device : Module, IChannel<Command>
    {
        private static ILogger logger = Logger.GetLogger<Byte7Device>();

        private IDetector<Command> detector;
        private IChannel<Command> channel;
        /// <summary>
        /// Start resets this event and Stop sets it, so a Detect task waiting between attempts
        /// wakes at once on Stop instead of sleeping out the 5 s.
        /// </summary>
        private ManualResetEvent signal = new ManualResetEvent(false);
        /// <summary>
        /// Generation counter that each Start increments. Each Detect task exits once its number
        /// differs, e.g. after Start (1), Stop, Start (2) the first task sees 1 != 2 and stops
        /// whatever it found.
        /// </summary>
        private int run;

        public event MessageHandler<Command> OnMessage;

        public ITransport Transport
        {
            get { return channel == null ? null : channel.Transport; }
        }

        public Byte7Device(IDetector<Command> detector)
        {
            this.detector = detector;
        }

        public override void Start()
        {
            lock (StateLock)
            {
                // Start is allowed only from Created or Stopped, so a second Start while detecting
                // or Ready throws.
                if (State != ModuleState.Created && State != ModuleState.Stopped)
                    throw new ModuleException("{0} : Start from {1}", Name, State);
                signal.Reset();
                SetState(ModuleState.Starting);
                int current = ++run;
                Task.Factory.StartNew(() => Detect(current), TaskCreationOptions.LongRunning);
            }
        }

        public override void Stop()
        {
            lock (StateLock)
            {
                // Stop on a module that never started or already stopped does nothing.
                if (State == ModuleState.Stopped || State == ModuleState.Created)
                    return;
                if (channel != null)
                    channel.Stop();
                channel = null;
                SetState(ModuleState.Stopped);
                signal.Set();
            }
        }

        public Command Query(Command message)
        {
            return Attached().Query(message);
        }

        public Command Query(Command message, TimeSpan timeout)
        {
            return Attached().Query(message, timeout);
        }

        public void Send(Command message)
        {
            Attached().Send(message);
        }

        private IChannel<Command> Attached()
        {
            // The field is copied to a local, so a Stop that sets it to null between the check and
            // the call does not cause a null dereference.
            var current = channel;
            if (current == null)
                throw new TimeoutException(Name + ": bus not found");
            return current;
        }

        private void Detect(int current)
        {
            while (State != ModuleState.Stopped && current == run)
            {
                IChannel<Command> found = null;
                try
                {
                    // An exception from Find is logged and treated like "not found", so the loop
                    // retries.
                    found = detector.Find();
                }
                catch (Exception ex)
                {
                    logger.Warn(ex.Message);
                }
                lock (StateLock)
                {
                    // Stop or a new Start may have happened during Find, so the state is checked
                    // again under the lock, and a channel found too late is stopped instead of
                    // attached.
                    if (State == ModuleState.Stopped || current != run)
                    {
                        if (found != null)
                            found.Stop();
                        return;
                    }
                    if (found != null)
                    {
                        channel = found;
                        channel.OnMessage += InvokeMessage;
                        SetState(ModuleState.Ready);
                        return;
                    }
                    // InitError is set again after each failed attempt.
                    SetState(ModuleState.InitError);
                }
                signal.WaitOne(TimeSpan.FromSeconds(5));
            }
        }

        private void InvokeMessage(Command message)
        {
            if (OnMessage != null)
                OnMessage(message);
        }
    }
}
