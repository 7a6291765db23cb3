// Stand-in for the web back-end's user database: accounts and their organisations, each with its
// subscription (free or paid) to the app's service and its members with roles, kept in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ApiServer
{
    public class Account
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Verified { get; set; }
        /// <summary>The one-time code last sent, until the account is verified.</summary>
        public string Code { get; set; }
        public string RegToken { get; set; }
        /// <summary>Access tokens handed out by getjwt / refreshjwt.</summary>
        public List<string> Tokens { get; set; } = new List<string>();
    }

    public class Member
    {
        public string AccountId { get; set; }
        /// <summary>"Admin" or "User".</summary>
        public string Role { get; set; }
    }

    public class Organization
    {
        public string Id { get; set; }
        /// <summary>Id of the organisation's subscription to the app's service (the licence's subscription id).</summary>
        public string ServiceId { get; set; }
        public bool Paid { get; set; }
        public DateTime ExpirationDate { get; set; }
        public List<Member> Members { get; set; } = new List<Member>();
    }

    public class AccountStore
    {
        // The app's service, and the plan and tier the app takes for free.
        public const string AppServiceId = "298E8E3E-469C-40C3-808A-8995BB682C72";
        private const string FreePlanId = "8830ac3d-0957-45c9-ae78-08d98310b4f6";
        private const string FreeTierId = "8c69b3ec-b13f-4cd5-b62a-06ab0112c01a";
        private const string PaidPlanId = "3f0c6a52-5d1e-4b8a-9c41-2e7d0b9a6f13";
        private const string PaidTierId = "b7e2d914-8a63-4f0c-a5d2-61c9e3f4a087";
        private static readonly JsonSerializerOptions FileOptions = new JsonSerializerOptions { WriteIndented = true };

        [JsonIgnore]
        public string Path { get; private set; }
        public List<Account> Accounts { get; set; } = new List<Account>();
        public List<Organization> Organizations { get; set; } = new List<Organization>();

        public static AccountStore Load(string path)
        {
            var store = File.Exists(path) ? JsonSerializer.Deserialize<AccountStore>(File.ReadAllText(path)) : new AccountStore();
            store.Path = path;
            return store;
        }

        public void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
            File.WriteAllText(Path, JsonSerializer.Serialize(this, FileOptions));
        }

        public Account Find(string email) => Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        public Account FindById(string id) => Accounts.FirstOrDefault(a => a.Id == id);

        /// <summary>The account an "Authorization: Bearer token" header belongs to.</summary>
        public Account FindByToken(string authorization)
        {
            var token = authorization?.Split(' ').Last();
            return token == null ? null : Accounts.FirstOrDefault(a => a.Tokens.Contains(token));
        }

        public Organization FindService(string serviceId) => Organizations.FirstOrDefault(o => string.Equals(o.ServiceId, serviceId, StringComparison.OrdinalIgnoreCase));

        public Organization OrganizationOf(Account account) => Organizations.First(o => o.Members.Any(m => m.AccountId == account.Id));

        /// <summary>Creates an account with an organisation of its own, the account being its only member.</summary>
        public Account Add(string email, string password, string firstName, string lastName, bool paid, string role, bool verified)
        {
            var account = new Account { Id = Guid.NewGuid().ToString("N"), Email = email, FirstName = firstName, LastName = lastName, Verified = verified };
            SetPassword(account, password);
            Accounts.Add(account);
            Organizations.Add(new Organization
            {
                Id = Guid.NewGuid().ToString(),
                ServiceId = Guid.NewGuid().ToString(),
                Paid = paid,
                ExpirationDate = DateTime.UtcNow.Date.AddYears(1),
                Members = { new Member { AccountId = account.Id, Role = role } }
            });
            Save();
            return account;
        }

        public void SetPassword(Account account, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            account.PasswordSalt = Convert.ToBase64String(salt);
            account.PasswordHash = Convert.ToBase64String(Hash(password, salt));
        }

        public bool CheckPassword(Account account, string password) =>
            account != null && password != null
            && CryptographicOperations.FixedTimeEquals(Hash(password, Convert.FromBase64String(account.PasswordSalt)), Convert.FromBase64String(account.PasswordHash));

        private static byte[] Hash(string password, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);

        public string IssueToken(Account account)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            account.Tokens.Add(token);
            Save();
            return token;
        }

        /// <summary>Makes a new one-time code for the account and prints it instead of mailing it.</summary>
        public void SendCode(Account account)
        {
            account.Code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            Save();
            Console.WriteLine($"[otp] one-time code for {account.Email}: {account.Code}");
        }

        // The JSON shapes below are what the app reads (UserInfoResponse, ServiceModel, OrganizationServiceModel).

        public object UserInfo(Account account)
        {
            var organization = OrganizationOf(account);
            return new
            {
                identityId = account.Id,
                email = account.Email,
                firstName = account.FirstName,
                lastName = account.LastName,
                services = new[] { Service(organization, organization.Members.Where(m => m.AccountId == account.Id)) },
                currentOrganization = new { id = organization.Id, services = new[] { Service(organization, organization.Members) } }
            };
        }

        private object Service(Organization organization, IEnumerable<Member> members) => new
        {
            id = organization.ServiceId,
            serviceId = AppServiceId,
            organizationId = organization.Id,
            members = members.Select(m => new { identityId = m.AccountId, email = FindById(m.AccountId)?.Email, role = new { name = m.Role } })
        };

        public object OrganizationService(Organization organization) => new
        {
            id = organization.ServiceId,
            organizationId = organization.Id,
            serviceId = AppServiceId,
            isActive = true,
            isValid = organization.ExpirationDate > DateTime.UtcNow,
            isTrial = false,
            expirationDate = organization.ExpirationDate,
            trialExpirationDate = (DateTime?)null,
            plan = new { id = organization.Paid ? PaidPlanId : FreePlanId },
            tier = new { id = organization.Paid ? PaidTierId : FreeTierId }
        };
    }
}
