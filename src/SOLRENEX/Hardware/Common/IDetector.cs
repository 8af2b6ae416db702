using SOLRENEX.ServiceModel;

namespace SOLRENEX.Hardware.Common
{
    // Находит устройство и отдает открытый канал к нему (null, если не найдено)
    public interface IDetector<T> where T : class
    {
        IChannel<T> Find();
    }
}
