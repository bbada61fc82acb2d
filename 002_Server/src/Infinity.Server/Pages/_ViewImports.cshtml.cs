/*
 * Page model with an empty OnGet, so rendering loads no data.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Infinity.Server.Pages
{
    public class _ViewImportsModel : PageModel
    {
        public void OnGet()
        {
        }
    }
}
