using SOLRENEX.ServiceModel.MsgBus.Client;
using System;
using System.Collections.Generic;

namespace SOLRENEX.ServiceModel.MsgBus.Server
{
  /// <summary>
  ///  Сервис который содержит в себе множество под-сервисов, это позволяет, дина сообщение отправить сразу нескольким сервисам, кроме того появяется возможность находить сервисы обращаясь по именам.
  /// </summary>
  public interface IPoolService : IService, IEnumerable<IService>
  {
    /// <summary>
    ///  Находит первый сервис по фиксируемому интерфейсу, например основному
    /// </summary>
    ///<typeparam name="T">Тип по которому находим сервис</typeparam>
    T GetService<T>();
    /// <summary>
    ///  Находит конкетный сервис по имени и по интерфейсу, например основному.
    /// </summary>
    ///<typeparam name="T">Тип по которому находим сервис</typeparam>
    ///<param name="name">Имя сервиса объявленное в системном файле запуска сервисов.</param> 
    T GetService<T>(string name);
    /// <summary>
    /// Аналогично методу GetService но возвращает NULL, если интерфейс не найден (использовать с осторожностью)
    /// </summary>
    T TryGetService<T>();
    /// <summary>
    /// Аналогично методу GetService но возвращает NULL, если интерфейс или имя не найден в сервисной системе (использовать с осторожностью)
    /// </summary>
    T TryGetService<T>(String name);
    /// <summary>
    /// Запрашивает все сервисы реализующие интерфейс, происходит по всей цепочке. Если сервис
    /// не найден возвращает пустой массив.
    /// </summary>
    ///<typeparam name="T">Тип по которому находим сервис</typeparam>
    T[] TryGetServices<T>();

    /// <summary>
    /// Вставляет сервис в начало цепочки (последовательность запросов)
    /// </summary>
    void Insert(IService service);
  }
}
