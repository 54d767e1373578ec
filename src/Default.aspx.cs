/*
 * An empty page class with no code of its own.
 */
using System.Security.Principal;
using System.Web;
using System.Web.UI;

namespace TrackIt.Application.Web.SelfService.WindowsAuth
{
    public class _Default : Page
    {

    }
}
