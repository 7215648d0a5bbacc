// Stand-in for the larger program's sign-in: SignIn.axd?id=USER&ReturnUrl=URL signs USER in and goes on to URL.
using System.Web;
using System.Web.SessionState;

namespace stubs
{
    public class SignIn : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            context.Session["LoginUserId"] = context.Request["id"];
            context.Response.Redirect(context.Request["ReturnUrl"]);
        }
    }
}
