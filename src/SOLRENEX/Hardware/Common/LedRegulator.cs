using SOLRENEX.ServiceModel;
using SOLRENEX.Utils;
using SOLRENEX.Utils.Loggers;
using System;

namespace SOLRENEX.Hardware.Common
{
    // Регулятор разработанный специально для светотроиков
    public class LedRegulator : PidRegulator
    {
        private double limit;
        
        public LedRegulator(string name, Property input, Property output, double min, double max, double Kp, double Ki, double Kd, double limit) : base(name, input, output, min, max, Kp, Ki, Kd)
        {
            this.limit = limit;
        }
 
        private static readonly ILogger logger = Logger.GetLogger(typeof(LedRegulator));
        public override void Regulate()
        {
            try
            {
                double value = ReadInput();               // Прочьть входную величину
                double target = (double)Get();            // Получить величину к которой стремимся
                double offset = Compute(target, value);   // Получить поправку
                double current = (double)output.Get();    // Получить текущее значение на выходе регулятора
                double pre = current;
                // The output is incremental: Compute returns a correction that is added to the
                // present output, not an absolute setpoint.
                current += offset;                        // Внести поправку к предыдущему показанию на выходе
                // While both the old and the new output are below limit, the correction is dropped
                // and the output stays put, so only a step reaching limit takes effect.
                if (current < limit && pre < limit)
                    current = pre;
                // The min and max clamp runs after the limit check, so it still bounds the result.
                if (current < min)                        // Если вышли за рамки - вводим ограничения
                    current = min;
                if (current > max)
                    current = max;
                output.Set(current);                      // Установить на выход
                fail.SetModel(false);
            }
            catch (Exception error)
            {
                logger.Error(error);
                // Any exception leaves the output unchanged and raises fail until a later pass
                // succeeds.
                fail.SetModel(true);
            }
        }
    }
}
