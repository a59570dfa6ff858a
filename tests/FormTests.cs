/*
 * Checks the form helpers in two ways. Dedicated helpers find fields by id inside an existing form
 * with id form. FormTagHelper picks its form from Action, finds fields by ds- markers, wraps the
 * template in a new form and appends the token. Fields gain a name and usually required, and the
 * tests also check action URLs, script handlers and values taken from the cache or the account.
 */
using System.Linq;
using System.Threading.Tasks;

namespace HtmlTagHelper.Tests
{
    public class FormTests
    {
        /// <summary>
        /// The hidden input that FormTagHelper appends last, carrying the cached token tok. The
        /// dedicated helpers never add it.
        /// </summary>
        private const string Token = "<input type=\"hidden\" name=\"__DraroTraRequestVerificationToken\" id=\"__DraroTraRequestVerificationToken\" value=\"tok\"/>";

        /// <summary>
        /// Renders FormTagHelper with a fixed cache: token tok, post p2, label Travel and the given
        /// user name, where null means signed out. Table is always notes, but only the table
        /// actions put it in the markup.
        /// </summary>
        private static async Task<string> Form(string action, string template, string userName = null)
        {
            var cache = Razor.NewCache();
            await cache.AddToken("tok");
            await cache.AddUserName(userName);
            await cache.AddPostId("p2");
            await cache.AddLabelName("Travel");
            return await Razor.Render(new FormTagHelper(cache, Blog.Accounts()) { Action = action, Table = "notes" }, "form", template);
        }

        /// <summary>
        /// The template with an input for each field, marked by id (ids true) or by ds- attribute.
        /// </summary>
        private static string Inputs(bool ids, params string[] fields) =>
            string.Concat(fields.Select(field => ids ? $"<input id=\"{field}\">" : $"<input ds-{field}>"));

        /// <summary>
        /// Needs each input to gain name and then required right after its id or marker. For
        /// example, ("email", "Email") without ids needs &lt;input ds-email name="Email"
        /// required="required"&gt;. The check is a substring match, so attribute order matters.
        /// </summary>
        private static void AssertRequired(string html, bool ids, params (string Field, string Name)[] fields)
        {
            foreach (var (field, name) in fields)
            {
                Assert.Contains((ids ? $"<input id=\"{field}\"" : $"<input ds-{field}") + $" name=\"{name}\" required=\"required\">", html);
            }
        }

        [Fact]
        public async Task LoginFormPostsUserNameAndPassword()
        {
            // The id form gains action and method. The error div gets the validation-summary
            // attributes and a placeholder list, each input gets its name, and the forget-password
            // link gets its URL. No token is appended.
            var html = await Razor.Render(new Login(), "login",
                "<form id=\"form\"><div id=\"error\"></div><input id=\"username\"><input id=\"password\"><a id=\"forgetpassword\">?</a></form>");

            Assert.Equal("<form id=\"form\" action=\"/account/login\" method=\"post\">" +
                "<div id=\"error\" class=\"validation-summary-valid\" data-valmsg-summary=\"true\"><ul> <li display='none'>  </li>   </ul></div>" +
                "<input id=\"username\" name=\"UserName\" required=\"required\"><input id=\"password\" name=\"Password\" required=\"required\">" +
                "<a id=\"forgetpassword\" href=\"/account/resetpassword\">?</a></form>", html);

            // The same fields are found by ds- markers here, the link by ds-forget, and the token
            // lands just before the closing tag.
            html = await Form("login", "<input ds-username><input ds-password><a ds-forget>?</a>");

            Assert.Equal("<form action=\"/account/login\" method=\"post\"><input ds-username name=\"UserName\" required=\"required\">" +
                "<input ds-password name=\"Password\" required=\"required\"><a ds-forget href=\"/account/resetpassword\">?</a>" + Token + "</form>", html);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task RegisterFormNamesEveryField(bool ids)
        {
            var template = Inputs(ids, "username", "password", "email", "phonenumber", "firstname", "lastname", "userimage");
            var html = ids
                ? await Razor.Render(new Register(), "register", $"<form id=\"form\">{template}</form>")
                : await Form("register", template);

            // With ids, the existing form keeps its id first. FormTagHelper's new form carries
            // only action and method.
            Assert.StartsWith(ids ? "<form id=\"form\" action=\"/account/register\" method=\"post\">" : "<form action=\"/account/register\" method=\"post\">", html);
            AssertRequired(html, ids, ("username", "UserName"), ("password", "Password"), ("email", "Email"),
                ("phonenumber", "PhoneNumber"), ("firstname", "FirstName"), ("lastname", "LastName"));
            // UserImage gets a name but no required, unlike the other six fields.
            Assert.Contains(ids ? "<input id=\"userimage\" name=\"UserImage\">" : "<input ds-userimage name=\"UserImage\">", html);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task ContactFormSendsEmailSubjectAndMessage(bool ids)
        {
            var template = Inputs(ids, "email", "subject", "message") + (ids ? "<p id=\"error\"></p>" : "<p ds-error></p>");
            var html = ids
                ? await Razor.Render(new ContactUs(), "contactus", $"<form id=\"form\">{template}</form>")
                : await Form("contact", template);

            // Return false in onsubmit stops the browser's own post, leaving sending to the
            // contactUs script.
            Assert.StartsWith(ids ? "<form id=\"form\" action=\"/home/contactus\" method=\"post\" onsubmit=\"contactUs(this); return false;\">"
                : "<form action=\"/home/contactus\" method=\"post\" onsubmit=\"contactUs(this); return false;\">", html);
            AssertRequired(html, ids, ("email", "Email"), ("subject", "Subject"), ("message", "Message"));
            // In both modes the output must hold an element with the id error456.
            Assert.Contains("id=\"error456\"", html);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task NewsletterFormSendsTheEmail(bool ids)
        {
            var template = Inputs(ids, "email") + (ids ? "<p id=\"error\"></p>" : "<p ds-error></p>");
            var html = ids
                ? await Razor.Render(new Subscribe(), "subscribe", $"<form id=\"form\">{template}</form>")
                : await Form("subscribe", template);

            // The newsletter form submits through the sendSubscriber script in the same way.
            Assert.StartsWith(ids ? "<form id=\"form\" action=\"/home/subscribe\" method=\"post\" onsubmit=\"sendSubscriber(this); return false;\">"
                : "<form action=\"/home/subscribe\" method=\"post\" onsubmit=\"sendSubscriber(this); return false;\">", html);
            AssertRequired(html, ids, ("email", "Email"));
            // Both modes must produce the id error567.
            Assert.Contains("id=\"error567\"", html);
        }

        [Fact]
        public async Task SearchFormPostsTheTitleToTheLabelPage()
        {
            var cache = Razor.NewCache();
            await cache.AddLabelName("Travel");
            var html = await Razor.Render(new BlogSearch(cache), "blogsearch", "<form id=\"form\"><input id=\"title\"></form>");

            // The cached label name Travel becomes the action path, and the title input gets the
            // name Title and required.
            Assert.Equal("<form id=\"form\" action=\"/label/Travel\" method=\"post\"><input id=\"title\" name=\"Title\" required=\"required\"></form>", html);
            // FormTagHelper's search action gives the same form with the token added.
            Assert.Equal("<form action=\"/label/Travel\" method=\"post\"><input ds-title name=\"Title\" required=\"required\">" + Token + "</form>",
                await Form("search", "<input ds-title>"));
        }

        [Fact]
        public async Task SearchWithoutLabelPostsToTheHomePage()
        {
            var html = await Razor.Render(new BlogSearch(Razor.NewCache()), "blogsearch", "<form id=\"form\"><input id=\"title\"></form>");

            // With no label name cached, the search posts to the site root.
            Assert.StartsWith("<form id=\"form\" action=\"/\" method=\"post\">", html);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CommentFormCarriesThePostIdAndLocksTheSignedInName(bool ids)
        {
            var template = Inputs(ids, "name", "content");
            string html;
            if (ids)
            {
                // The id case builds its own cache with post p2 and the user "ann", matching what
                // Form caches.
                var cache = Razor.NewCache();
                await cache.AddPostId("p2");
                await cache.AddUserName("ann");
                html = await Razor.Render(new PostComment(cache), "postcomment", $"<form id=\"form\">{template}</form>");
            }
            else
            {
                html = await Form("comment", template, "ann");
            }

            Assert.StartsWith(ids ? "<form id=\"form\" action=\"/home/postcomment\" method=\"post\">" : "<form action=\"/home/postcomment\" method=\"post\">", html);
            // A signed-in name is written as the field's value and made readonly, so it can't be
            // edited.
            Assert.Contains((ids ? "<input id=\"name\"" : "<input ds-name") + " name=\"Name\" required=\"required\" value=\"ann\" readonly=\"readonly\">", html);
            AssertRequired(html, ids, ("content", "Content"));
            // The post id comes from the cache, p2 here, and travels in a hidden PostId input.
            Assert.Contains("<input type=\"hidden\" name=\"PostId\" id=\"PostId\" value=\"p2\"", html);
        }

        [Fact]
        public async Task CommentNameIsFreeWhenSignedOut()
        {
            var html = await Form("comment", "<input ds-name>");

            // With no user cached, the name field gets a name and required but no value or
            // readonly.
            Assert.Contains("<input ds-name name=\"Name\" required=\"required\">", html);
        }

        [Fact]
        public async Task ProfileFormIsFilledFromTheAccount()
        {
            var html = await Form("profile", Inputs(false, "email", "firstname", "role"), "ann");

            // Signed in as "ann", each field takes its value from the account found by
            // Blog.Accounts, with Role as Admin. The role input puts value after required while
            // the others put it before, and the exact-string match depends on that order.
            Assert.Equal("<form action=\"/account/editprofile\" method=\"post\">" +
                "<input ds-email name=\"Email\" value=\"ann@lake.test\" required=\"required\">" +
                "<input ds-firstname name=\"FirstName\" value=\"Ann\" required=\"required\">" +
                "<input ds-role name=\"Role\" required=\"required\" value=\"Admin\">" + Token + "</form>", html);
        }

        [Fact]
        public async Task ProfileFormIsLeftEmptyWhenSignedOut()
        {
            // Signed out, the email input gets no name, value or required, but the form and token
            // are still written.
            Assert.Equal("<form action=\"/account/editprofile\" method=\"post\"><input ds-email>" + Token + "</form>",
                await Form("profile", "<input ds-email>"));
        }

        [Theory]
        [InlineData("addrow", "addRow(this); return false;")]
        [InlineData("modifycolumn", "modifyColumn(this); return false;")]
        [InlineData("droptable", "dropTable(); return false;")]
        [InlineData("deletecolumn", "deleteColumn(this); return false;")]
        [InlineData("modify", "modify(this); return false;")]
        public async Task TableFormCarriesTheTableNameAndToken(string action, string onsubmit)
        {
            // Table actions get a placeholder action and GET plus a script handler; only
            // droptable's handler takes no argument.
            var html = await Form(action, "<input name=\"text\">");

            // The existing named input is left as it is. A hidden ds_TableName input follows it,
            // whose value is the Table property.
            Assert.StartsWith($"<form action=\"#\" method=\"get\" onsubmit=\"{onsubmit}\"><input name=\"text\"><input type=\"hidden\" id=\"ds_TableName\"", html);
            // The table value notes comes just before the token at the end of the form.
            Assert.EndsWith("value=\"notes\"/>" + Token + "</form>", html);
        }
    }
}
