/*
 * Page model with only an empty constructor and no handlers or data.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Infinity.Server.Pages
{
    public class HomeModel : PageModel
    {

        public HomeModel()
        {
        }
    }
}
