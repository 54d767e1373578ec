/*
 * Turns a Windows-authenticated request into a cookie plus a redirect to the parent application's
 * self-service path. On each authenticated request the user's SID and name go into a cookie, and
 * the browser is sent back. The same URL builder also serves requests ending in 401: their body is
 * replaced with a script redirect.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;

namespace TrackIt.Application.Web.SelfService.WindowsAuth
{
    public class Global : HttpApplication
    {
        private const string WindowsAuthenticationCookieName = "SelfServiceWindowsAuth";
        private const string SidCookiePropertyName = "SID";
        private const string UserNameCookiePropertyName = "UserName";
        private const string DefaultSelfServiceRedirectPath = "../SelfService";

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            if (HttpContext.Current.User != null)
            {
                // The cast assumes Windows authentication; any other identity type throws here.
                var windowsIdentity = (WindowsIdentity)HttpContext.Current.User.Identity;
                if (windowsIdentity.User != null)
                {
                    var cookie = new HttpCookie(WindowsAuthenticationCookieName);
                    cookie.Values.Add(SidCookiePropertyName, windowsIdentity.User.ToString());
                    cookie.Values.Add(UserNameCookiePropertyName, windowsIdentity.Name);
                    Response.Cookies.Add(cookie);

                    // Response.Redirect ends the response, so the cookie must be added before this
                    // call.
                    Response.Redirect(getSelfServiceRedirectUrl());
                }
            }
        }

        private string getSelfServiceRedirectUrl()
        {
            var redirectUrl = DefaultSelfServiceRedirectPath;
            // Cuts the application path at its last slash, so "/TrackIt/WindowsAuth" becomes
            // "/TrackIt" and "/" becomes an empty string; the relative default is kept only when
            // no slash exists.
            var applicationPathPosition = Request.ApplicationPath.LastIndexOf('/');
            if (applicationPathPosition > -1)
            {
                redirectUrl = Request.ApplicationPath.Substring(0, applicationPathPosition);
            }

            if (Request.QueryString.HasKeys())
            {
                var queryStringValues = new System.Text.StringBuilder("/?");
                foreach (var key in Request.QueryString.AllKeys)
                {
                    // Keys with empty values are dropped, so if every value is empty the URL ends
                    // in a bare "/?".
                    if (Request.QueryString[key] != string.Empty)
                    {
                        // The length is still 2 only before the first pair, so "&" goes between
                        // pairs only.
                        if (queryStringValues.Length > 2)
                        {
                            queryStringValues.Append("&");
                        }
                        queryStringValues.AppendFormat("{0}={1}", key, HttpUtility.UrlEncode(Request.QueryString[key]));
                    }
                }
                redirectUrl += queryStringValues.ToString();
            }

            return redirectUrl;
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            if (Response.StatusCode == 401)
            {
                Response.Clear();
                
                // The URL is escaped for JavaScript first and then for the HTML attribute that
                // wraps the script.
                Response.Write(string.Format(@"<html><body onload=""window.location.href='{0}';""></body></html>", HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(getSelfServiceRedirectUrl()))));
            }
        }
    }
}
