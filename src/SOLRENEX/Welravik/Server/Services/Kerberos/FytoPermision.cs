namespace SOLRENEX.Welravik.Server.Services.Kerberos
{
    /// <summary>
    /// Members take implicit values 0 to 3 in declared order, so reordering or inserting changes
    /// their numbers.
    /// </summary>
    public enum FytoPermision
    {
        View,           /// <summary>Право просмотра параметров и состояния системы</summary>
        Control,        /// <summary>Право управления процессом и системами</summary>
        Security,       /// <summary>Администратор системы управления процессом (может изменять конфигурацию системы управления процессом)</summary>
        System          /// <summary>Системный администратор (права на операции в том числе в ОС)</summary>
    }
}
