/*
 * Stand-in for the site's account service, which the site that loads the tag helpers hands in: it
 * finds a user by name among the users it is given (the example's data file), or gives null.
 */
using LordetixTechnologies.BloggerDotCore;
using LordetixTechnologies.BloggerDotCore.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Stubs
{
    public class AccountService : IAccountService
    {
        private readonly IEnumerable<UserIdentity> Users;

        public AccountService(IEnumerable<UserIdentity> users)
        {
            Users = users;
        }

        public Task<UserIdentity> GetUserByName(string name) =>
            Task.FromResult(Users.FirstOrDefault(user => string.Equals(user.UserName, name, StringComparison.OrdinalIgnoreCase)));
    }
}
