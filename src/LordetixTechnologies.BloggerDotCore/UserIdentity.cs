/*
 * One account as IAccountService returns it. When a user is signed in, the profile form fills its
 * fields from this record. UserImage holds raw image bytes, and FirstLetter and Names are
 * ready-made display text.
 */
namespace LordetixTechnologies.BloggerDotCore
{
    public class UserIdentity
    {
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string FormatedDate { get; set; }
        public string FirstLetter { get; set; }
        public string Names { get; set; }
        public string Role { get; set; }
        public byte[] UserImage { get; set; }
    }
}
