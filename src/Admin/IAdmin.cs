/*
 * Lists the site's uploaded files; AdminFiles serves them from BlogData.
 */
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Admin
{
    public interface IAdmin
    {
        Task<IEnumerable<FileModel>> GetFiles();
    }
}
