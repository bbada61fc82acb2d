/*
 * Page model whose GET handler does nothing, so the page renders from its markup alone.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Infinity.Server.Pages
{
    public class AuthCallbackModel : PageModel
    {

        public void OnGet()
        {
        }
    }
}
