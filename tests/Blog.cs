/*
 * Builds new test fixtures on every call, so a test can change what it gets without affecting
 * other tests. Only Configuration is a single shared instance.
 */
using LordetixTechnologies.BloggerDotCore;
using Microsoft.Extensions.Configuration;
using Stubs;
using System;
using System.Collections.Generic;

namespace HtmlTagHelper.Tests
{
    /// <summary>
    /// A small blog: four posts under two labels, one without an image, two users and its address.
    /// </summary>
    public static class Blog
    {
        /// <summary>
        /// BlogAddress is the only setting, so reading any other key through the indexer gives
        /// null.
        /// </summary>
        public static readonly BlogConfiguration Configuration = new BlogConfiguration(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["BlogAddress"] = "http://blog.test/" }).Build());

        /// <summary>
        /// TitleLink lower-cases the title and turns spaces into hyphens, so "Canoe trip" gives
        /// "canoe-trip". TitleFirstLetter takes the first character, which needs a non-empty title.
        /// Date is two days before creation, so a later GetCurrentTimeString sees TotalDays just
        /// over 2, casts it to 2 and shows "2 days ago".
        /// </summary>
        public static ViewPost Post(string label, string title, string id, string image) => new ViewPost
        {
            Name = label,
            Title = title,
            Content = "Text of " + title,
            PostImage = image,
            TitleLink = title.ToLowerInvariant().Replace(' ', '-'),
            PostId = id,
            Author = "ann",
            FormattedDate = "Dec 1, 2026",
            Comments = 2,
            TitleFirstLetter = title.Substring(0, 1),
            Date = DateTime.Now.AddDays(-2)
        };

        /// <summary>
        /// p1 has no image, so image handling can be checked against a null PostImage. Two posts
        /// fall under each label.
        /// </summary>
        public static ViewPost[] Posts() => new[]
        {
            Post("Recipes", "Smoked trout", "p1", null),
            Post("Travel", "Canoe trip", "p2", "/canoe.jpg"),
            Post("Travel", "First ice", "p3", "/ice.jpg"),
            Post("Recipes", "Blueberry pie", "p4", "/pie.jpg")
        };

        /// <summary>
        /// The user "ann" fills every field, including three image bytes. The user "bob" sets only
        /// four fields and leaves the rest null. Lookups ignore case, so "ANN" also finds "ann".
        /// </summary>
        public static AccountService Accounts() => new AccountService(new[]
        {
            new UserIdentity
            {
                UserName = "ann", Email = "ann@lake.test", FirstName = "Ann", LastName = "Berg", PhoneNumber = "555-0101",
                FormatedDate = "Jan 5, 2026", FirstLetter = "A", Names = "Ann Berg", Role = "Admin", UserImage = new byte[] { 1, 2, 3 }
            },
            new UserIdentity { UserName = "bob", FirstName = "Bob", FirstLetter = "B", Role = "Author" }
        });
    }
}
