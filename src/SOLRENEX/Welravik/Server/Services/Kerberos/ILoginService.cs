using SOLRENEX.Authentication;
using SOLRENEX.ServiceModel.MsgBus;

namespace SOLRENEX.Welravik.Server.Services.Kerberos
{
    /// <summary>
    /// Bound to the bus key "Login"; callers and hosts must use this exact string.
    /// </summary>
    [ServiceKey("Login")]
    public interface ILoginService
    {
        /// <summary>Производит аутентификацию пользователя в домене.</summary>
        /// <param name="user">Имя пользователя</param>
        /// <param name="password">Пароль</param>
        AuthenticationResult Login(string user, string password);
    }
}
