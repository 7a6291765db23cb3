/*
 * Holds a user's profile, seat flag and services. FullName joins first and last name with a space,
 * so a null part leaves a stray space; with only FirstName "A" set, it gives "A ".
 */
using System.Collections.Generic;
using SkillReporter.Core.Models.REST;

namespace SkillReporter.Core.Models
{
    public class UserData
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName
        {
            get { return $"{FirstName} {LastName}"; }
        }
        public string Email { get; set; }
        public bool HasValidSeat { get; set; }

        public IEnumerable<ServiceModel> Services { get; set; }
        public OrganizationServiceModel OrganizationService { get; set; }
    }
}
