// Stand-in for the web server's CommServe database contexts: users (Umusers) and the user groups of a user, read from the store.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GALLANIX.WebServer.Services
{
    public partial class CommServDBORMContext
    {
        /// <summary>The CommCell users; a directory user's login is "domain\name".</summary>
        public IQueryable<Umuser> Umusers
        {
            get
            {
                return CommServe.Store.Rows("users").Select(u => new Umuser
                {
                    Id = (int)u["userId"],
                    Login = string.IsNullOrEmpty((string)u["domainName"]) ? (string)u["userName"] : u["domainName"] + "\\" + u["userName"]
                }).AsQueryable();
            }
        }
    }

    public partial class Umuser
    {
        public int Id { get; set; }
        public string Login { get; set; }
    }

    public partial interface ICVIDAEntityDbContext
    {
        List<string> GetUserGroupsOfUser(int userId);
    }

    public partial class CVIDAEntityDbContext : ICVIDAEntityDbContext
    {
        /// <summary>The names of the CommCell user groups the user belongs to.</summary>
        public List<string> GetUserGroupsOfUser(int userId)
        {
            return CommServe.Store.Rows("usergroups").Where(g => g["userIds"]?.Values<int>().Contains(userId) ?? false)
                .Select(g => (string)g["userGroupName"]).ToList();
        }
    }
}
