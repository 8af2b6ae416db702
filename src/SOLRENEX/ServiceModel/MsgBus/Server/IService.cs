namespace SOLRENEX.ServiceModel.MsgBus.Server
{
  /// <summary>
  ///  Абстрактный сервис, который может обрабатывать сообщения.
  /// </summary>
  public interface IService : IModule, IDispatcher<Message>
  {
      /// <summary>
      ///  Идентификатор сервиса.
      /// </summary>
      int ID { get; }

      /// <summary>
      ///  Функции запроса неоюходимых данных сервиса. 
      ///  М.о запрашивать параметры управления сервисом
      /// </summary>
      Property GetProperty(string name);
      /// <summary>
      /// Same lookup as GetProperty; the Try prefix marks lookups that may find nothing.
      /// </summary>
      Property TryGetProperty(string name);
      /// <summary>
      /// Typed counterparts of the lookups above, returning Prop&lt;T&gt; instead of the untyped
      /// Property.
      /// </summary>
      Prop<T> GetProperty<T>(string name);
      Prop<T> TryGetProperty<T>(string name);

   
      /// <summary>
      ///  Выполняет завершающую обработку сообщения,
      /// </summary>
      /// <param name="data">Сообщение нуждающееся в обработке</param>
      void Execute(Message data);

      /// <summary>
      ///  Запрашивает интерфейс сервиса. М.б. возвращет Null если интерфеса не содержит.
      /// </summary>
      T GetInterface<T>();
  }
}
