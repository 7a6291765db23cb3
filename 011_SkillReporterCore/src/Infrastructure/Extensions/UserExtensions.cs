/*
 * A user is free when its organization service is marked free, its service list is empty, or it
 * has no organization service; a null user is not free.
 */
using System.Linq;

using SkillReporter.Core.Models;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class UserExtensions
    {
        public static bool IsFree(this UserData user)
        {
            return user?.OrganizationService?.IsFree == true
                   || user?.Services?.Any() == false
                   || user != null && user.OrganizationService == null;
        }
    }
}
