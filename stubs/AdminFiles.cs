/*
 * Stand-in for the site's admin service (Admin.IAdmin), which the site that loads the tag helpers
 * hands in: GetFiles gives the site's uploaded files, here the ones it is given (the example's data
 * file).
 */
using Admin;
using LordetixTechnologies.BloggerDotCore;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stubs
{
    public class AdminFiles : IAdmin
    {
        private readonly IEnumerable<FileModel> Files;

        public AdminFiles(IEnumerable<FileModel> files)
        {
            Files = files;
        }

        public Task<IEnumerable<FileModel>> GetFiles() => Task.FromResult(Files);
    }
}
