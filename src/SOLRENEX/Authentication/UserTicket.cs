/*
 * Holds a signed-in user's permissions, group and role names, and answers access checks against
 * them. Each check first compares ValidEndTime with the current time and calls RefreshTicket once
 * that time has passed. The constructor leaves ValidEndTime at DateTime.MinValue, so every check
 * counts as expired until it is assigned. RefreshPermissions reloads Permissions through the
 * IAuthenticator given at construction, and the Invoke methods raise the change events.
 */
using System;
using System.Collections.Generic;
namespace SOLRENEX.Authentication
{
    public class UserTicket
    {
        public UserTicket(IAuthenticator authenticator)
        {
            Autenticator = authenticator;
            Permissions = new ResourcePermissions();
            Groups = new Dictionary<int, String>();
            Roles = new Dictionary<int, string>();
        }

        public event EventHandler UserChanged;
        public event EventHandler UserGroupsChanged;
        public event EventHandler UserRolesChanged;
        public event EventHandler UserPermissionChanged;

        public User User { get; internal set; }
        public ResourcePermissions Permissions { get; internal set; }
        public Dictionary<int, String> Groups { get; internal set; }
        public Dictionary<int, String> Roles { get; internal set; }
        public DateTime ValidEndTime { get; internal set; }

        public bool VerifyResource(String resource)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            return Permissions.ContainsKey(resource);
        }

        public bool VerifyPermission(String resource, String permission)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            return Permissions.ContainsPermission(resource, permission);
        }

        /// <summary>
        /// Returns true at the first permission found; an empty list returns false.
        /// </summary>
        public bool HasAnyPermissions(String resource, params String[] permissions)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            foreach (String permission in permissions)
            {
                if (Permissions.ContainsPermission(resource, permission))
                    return true;
            }
            return false;
        }

        public bool HasAllPermissions(String resource, params String[] permissions)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            List<String> permissoesArray = new List<string>(permissions.Length);
            permissoesArray.AddRange(permissions);
            // TrueForAll returns true on an empty list, so a call with no permission names
            // succeeds; otherwise every name must be present for the resource.
            return permissoesArray.TrueForAll((String p) =>
                {
                    return Permissions.ContainsPermission(resource, p);
                }
            );
        }

        public bool IsInRole(String roleName)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            // ContainsValue scans every entry and compares names with the default case-sensitive
            // ordinal comparison, while the int overload looks the id up directly as a key.
            return Roles.ContainsValue(roleName);
        }
        public bool IsInRole(int roleId)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            return Roles.ContainsKey(roleId);
        }

        public bool IsInGroup(String groupName)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            // Group names are matched with the same case-sensitive scan as role names.
            return Groups.ContainsValue(groupName);
        }

        public bool IsInGroup(int groupId)
        {
            if (ValidEndTime < DateTime.Now)
            {
                RefreshTicket();
            }
            return Groups.ContainsKey(groupId);
        }

        public void RefreshTicket()
        {
        }

        private IAuthenticator Autenticator;
        public void RefreshPermissions()
        {
            // Replaces the whole Permissions object with what the authenticator loads for the
            // current User, then raises UserPermissionChanged so listeners can read it again.
            Permissions = Autenticator.LoadUserPermissions(User);
            InvokePermissionChange();
        }

        public void InvokeUserChange()
        {
            // Handlers run synchronously on the calling thread; with no subscribers, nothing
            // happens.
            if (UserChanged != null)
            {
                UserChanged(this, EventArgs.Empty);
            }
        }
        
        public void InvokeGroupAssignChange()
        {
            if (UserGroupsChanged != null)
            {
                UserGroupsChanged(this, EventArgs.Empty);
            }
        }


        public void InvokeRoleChange()
        {
            if (UserRolesChanged != null)
            {
                UserRolesChanged(this, EventArgs.Empty);
            }
        }

        public void InvokePermissionChange()
        {
            if (UserPermissionChanged != null)
            {
                UserPermissionChanged(this, EventArgs.Empty);
            }
        }
    }
}
