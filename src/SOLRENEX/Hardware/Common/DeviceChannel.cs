/*
 * Wraps a replaceable IChannel<T> in a module that finds the channel, watches it and finds it
 * again on a background task. Start launches ProcessLoop, which asks the detector for a channel,
 * attaches to it and then pings the device about once a second. A failed ping, or a Failing state
 * from the inner channel, stops that channel and sets Failed, and the loop then detects again.
 * Stop only marks the module Stopping and wakes the loop through a shared event; the loop itself
 * stops the channel and ends in Stopped.
 */
using SOLRENEX.ServiceModel;
using SOLRENEX.ServiceModel.IO;
using SOLRENEX.Utils.Loggers;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SOLRENEX.Hardware.Common
{
    // Контроллер позволяет детектировать, подключать и мониторить каналы
    public abstract class DeviceChannel<T> : Module, IChannel<T> where T: class
    {
        /// <summary>
        /// A static field of a generic class, so each closed DeviceChannel&lt;T&gt; type has its
        /// own logger.
        /// </summary>
        private static ILogger logger = Logger.GetLogger<DeviceChannel<T>>();

        // Поле для хранения текущего API
        private IChannel<T> channel;

        private IDetector<T> detector;
        protected abstract void PingDevice();

        public ITransport Transport
        {
            get
            {
                return channel == null ? null : channel.Transport;
            }
        }

        public event MessageHandler<T> OnMessage;
        /// <summary>
        /// Interruptible sleep for the loop: the 5 s and 1 s waits end early once Stop sets it, and
        /// Start resets it for the next run.
        /// </summary>
        private ManualResetEvent signal = new ManualResetEvent(false);
        public DeviceChannel(IDetector<T> detector)
        {
            this.detector = detector;
        }

        // запус подключений
        public override void Start()
        {
            lock (StateLock)
            {
                // Start is allowed only from Created or Stopped; any other state throws.
                if (State != ModuleState.Created && State != ModuleState.Stopped)
                    throw new ModuleException("{0} : Start from {1}", Name, State);
                signal.Reset();
                SetState(ModuleState.Starting);
                Task.Factory.StartNew(() => ProcessLoop());
            }
        }

        // остановка подключений
        public override void Stop()
        {
            lock (StateLock)
            {
                if (State == ModuleState.Stopping || State == ModuleState.Stopped)
                    return;
                // Цикл не запущен - останавливать нечего
                if (State == ModuleState.Created)
                {
                    SetState(ModuleState.Stopped);
                    return;
                }
                // In any other state the loop is running; it sees Stopping, stops the channel and
                // sets Stopped itself.
                SetState(ModuleState.Stopping);
                // Проснемся
                signal.Set();
            }
        }

        // Запрос
        public virtual T Query(T message)
        {
            if (channel == null)
                throw new Exception("channel is null !!");

            // Locking on the channel object serialises queries and sends from several threads; the
            // method throws if no channel has been attached yet.
            lock (channel)
            {
                return channel.Query(message);
            }
        }

        // Запрос с таймаутом
        public virtual T Query(T message, TimeSpan timeout)
        {
            if (channel == null)
                throw new Exception("channel is null !!");

            lock (channel)
            {
                return channel.Query(message, timeout);
            }
        }

        // Просто отправка сообщения
        public virtual void Send(T message)
        {
            // Unlike Query, a send with no channel attached is dropped without an error.
            if (channel == null)
                return;

            lock (channel)
            {
                channel.Send(message);
            }
        }

        /// <summary>
        /// Stops the attached channel and waits for it, then passes through Failing to Failed so
        /// that ProcessLoop runs detection again; calling it while stopping throws.
        /// </summary>
        protected void Failure()
        {
            lock (StateLock)
            {
                if (State == ModuleState.Stopping || State == ModuleState.Stopped)
                    throw new ModuleException("{0} : Fail from {1}", Name, State);
                channel.Stop();
                channel.WaitForState(ModuleState.Stopped);
                SetState(ModuleState.Failing);
                SetState(ModuleState.Failed);
            }
        }

        private void Attach(IChannel<T> channel)
        {
            // Unsubscribes from the previous channel so that, after a new detection, each message
            // is raised once rather than once per channel ever attached.
            if (this.channel != null)
            {
                this.channel.OnMessage -= InvokeMessage;
                this.channel.OnState -= Channel_OnState;
            }
            this.channel = channel;
            this.channel.OnMessage += InvokeMessage;
            this.channel.OnState += Channel_OnState;
            Name = channel.Name;
        }

        private void InvokeMessage(T message)
        {
            try
            {
                if (OnMessage != null)
                    OnMessage(message);
            }
            catch (Exception error)
            {
                // Subscriber exceptions are logged and swallowed, so they do not propagate back
                // into the channel that raised the message.
                logger.Error("InvokeMessage: {0}", error.Message);
            }
        }
        private void Channel_OnState(IModule module, ModuleState state)
        {
            lock (StateLock)
            {
                // Only the inner channel entering Failing matters here; Monitor locks are
                // re-entrant, so Failure can take StateLock again.
                if (state != ModuleState.Failing)
                    return;
                Failure();
            }
        }

        protected override void SetState(ModuleState state)
        {
            lock (StateLock)
            {
                // While Stopping, every transition except Stopped is ignored. For example, if Stop
                // arrives during detector.Find, the later SetState(Running) is dropped and the
                // loop goes on to stop the channel.
                if (State == ModuleState.Stopping && state != ModuleState.Stopped)
                    return;
                base.SetState(state);
            }
        }

        private void ProcessLoop()
        {
            while (State != ModuleState.Stopped)
            {
                // Проверяем подключение
                if (State == ModuleState.Failed || State == ModuleState.Starting)
                {
                    SetState(ModuleState.Detecting);
                    // A null result counts as no channel; the loop then sets Failed and tries
                    // again after up to 5 s.
                    IChannel<T> dynamicChannel = detector.Find();
                    if (dynamicChannel != null)
                    {
                        Attach(dynamicChannel);
                        SetState(ModuleState.Running);
                    }
                    else
                    {
                        SetState(ModuleState.Failed);
                        signal.WaitOne(TimeSpan.FromSeconds(5));
                    }
                }
                // Проверяем доступность устройства
                if (State == ModuleState.Running)
                {
                    try
                    {

                        // PingDevice signals an unreachable device by throwing; otherwise the
                        // check repeats about once a second.
                        PingDevice();
                        signal.WaitOne(TimeSpan.FromSeconds(1));
                    }
                    catch (Exception)
                    {
                        // Остановка уже запрошена - ее завершит цикл
                        lock (StateLock)
                            if (State != ModuleState.Stopping)
                                Failure();
                    }
                }
                // Запрошена остановка
                if (State == ModuleState.Stopping)
                {
                    // The channel is null when Stop comes before any detection has succeeded.
                    if (channel != null)
                    {
                        channel.Stop();
                        channel.WaitForState(ModuleState.Stopped);
                    }
                    // Reaching Stopped ends the while loop.
                    SetState(ModuleState.Stopped);
                }
            }
        }
    }
}
