/*
 * Finds one user by name; AccountService matches ignoring case or returns null.
 */
using System.Threading.Tasks;

namespace LordetixTechnologies.BloggerDotCore.Interface
{
    public interface IAccountService
    {
        Task<UserIdentity> GetUserByName(string name);
    }
}
