using System;
using System.Threading.Tasks;

namespace SOLRENEX.Authentication
{
    /// <summary>
    /// The numbers are fixed and not contiguous: NotApplicable is 9, not 3. Any integer form of a
    /// Gender depends on these exact values, so don't renumber them or treat the enum as the range
    /// 0 to 2.
    /// </summary>
    public enum Gender : int { NotKnown = 0, Male = 1, Female = 2, NotApplicable = 9 }

    /// <summary>
    /// Authentication is separate from loading permissions. GetAuthentization only checks the
    /// login, and LoadUserPermissions must be called on its own. UserTicket keeps an IAuthenticator
    /// and calls LoadUserPermissions from RefreshPermissions.
    /// </summary>
    public interface IAuthenticator
    {
        #region Propriedades

        String ResultMessage { get; }

        #endregion
        /// <summary>
        /// Verifica se servidor de acesso Remoto está disponível
        /// </summary>
        /// <returns></returns>
        bool CheckAvailability();

        /// <summary>
        /// Realiza a Autenticação do usuário EFETIVAMENTE, porém ele não retorna as credenciais dele, 
        /// use LoadUserPermission para fazer isso, não é interessante carregar a qualquer momento as credenciais do usuarios
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        AuthenticationResult GetAuthentization(String loginName, String password);

        /// <summary>
        /// Carrega os Dados do usuário, suas permissões e seus grupos
        /// </summary>
        /// <returns></returns>
        ResourcePermissions LoadUserPermissions(User user);

        /// <summary>
        /// Recerrega o ticket com os dados do usuário e suas permissões
        /// </summary>
        /// <returns></returns>
        UserTicket RefreshTicket(UserTicket actualTicket);
    }

    /// <summary>
    /// Permissions can be looked up by a User or by a user name, and a ticket can be built straight
    /// from login and password. Unlike IAuthenticator, there is no CheckAvailability or
    /// ResultMessage. UserTicket's constructor accepts only IAuthenticator, not this interface.
    /// </summary>
    public interface IAuthenticator2
    {
        /// <summary>
        /// Carrega as credenciais do usuario pelo usuario
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        ResourcePermissions GetResourcePermission(User user);

        /// <summary>
        /// Carrega as credenciais do usuario passando o nome do usuario
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        ResourcePermissions GetResourcePermission(String userName);

        /// <summary>
        /// Cria um Ticket de acesso para um usuario informando login e senha
        /// </summary>
        /// <param name="loginName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        UserTicket GetUserTicket(string loginName, string password);

        /// <summary>
        /// Atualiza o ticket do usuario
        /// </summary>
        /// <param name="actualTicket"></param>
        /// <returns></returns>
        UserTicket RefreshTicket(UserTicket actualTicket);
    }

    /// <summary>
    /// SqlUserManagement implements this interface. There, the async role methods only run the
    /// matching sync method inside a task.
    /// </summary>
    public interface IUserManagement
    {
        #region Properties
        String ResultMessage { get; }
        #endregion

        bool CheckAvailability();
        
        /// <summary>
        /// Carrega todos os usuarios cadastrados no sistema
        /// </summary>
        /// <returns></returns>
        UserCollection LoadUsers(bool onlyVisibleUsers);

        /// <summary>
        /// Seleciona um Usuario pelo Id
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        User LoadUserById(int userId);

        /// <summary>
        /// Salvar um novo usuario no banco de dados
        /// </summary>
        /// <param name="newUser"></param>
        /// <param name="password"></param>
        void SaveUser(User newUser, string password);

        /// <summary>
        /// Atualiza as informações de um usuário
        /// </summary>
        /// <param name="user"></param>
        void UpdateUser(User user);

        /// <summary>
        /// Deleta um usuario do sistema
        /// </summary>
        /// <param name="user"></param>
        void DeleteUser(User user);

        /// <summary>
        /// Reseta o valor do contador de tentativas de login do usuario
        /// </summary>
        /// <param name="user"></param>
        void ResetFailedLoginCounter(User user);

        /// <summary>
        /// Atualiza a senha do usuario
        /// </summary>
        /// <param name="user"></param>
        /// <param name="newPass"></param>
        /// <returns></returns>
        ChangePassResult SetPassword(User user, String newPass);

        /// <summary>
        /// Atualiza a senha do usuario informando a senha antiga e a senha 
        /// nova
        /// </summary>
        /// <param name="user"></param>
        /// <param name="oldPass"></param>
        /// <param name="newPass"></param>
        /// <returns></returns>
        ChangePassResult ChangePassword(User user, String oldPass, String newPass);

        /// <summary>
        /// Atribuir uma nova Role ao usuario
        /// </summary>
        /// <param name="user"></param>
        /// <param name="roleName"></param>
        void AssignToRole(User user, String roleName);

        /// <summary>
        /// Atribuir uma nova Role ao usuario
        /// </summary>
        /// <param name="user"></param>
        /// <param name="roleName"></param>
        Task AssignToRoleAsync(User user, String roleName);

        /// <summary>
        /// remove a atribuição de uma Role do usuario
        /// </summary>
        /// <param name="user"></param>
        /// <param name="roleName"></param>
        void RemoveFromRole(User user, String roleName);

        /// <summary>
        /// remove a atribuição de uma Role do usuario
        /// </summary>
        /// <param name="user"></param>
        /// <param name="roleName"></param>
        Task RemoveFromRoleAsync(User user, String roleName);

        /// <summary>
        /// Roles assigned to one user, as opposed to the full role catalogue below.
        /// </summary>
        UserRoles LoadUserRoles(User user);
        /// <summary>
        /// Same visibility filter idea as LoadUsers(onlyVisibleUsers). UserRole.Visible defaults to
        /// true.
        /// </summary>
        UserRoles LoadAllRoles(bool onlyVisible);
    }
}
