/*
 * Maps each resource name to its permission names; checking an unknown resource returns false
 * instead of throwing.
 */
using System.Collections.Generic;
namespace SOLRENEX.Authentication
{
    public class ResourcePermissions : Dictionary<string, List<string>>
    {
        public bool ContainsPermission(string resource, string permission)
        {
            return this.ContainsKey(resource) && this[resource].Contains(permission);
        }
    }
}
