/*
 * MVC controller with one GET action, Default, which renders the view named DefaultReport rather
 * than a view matching the action name.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace DrivePortNet.Controllers
{
    public class ReportController : Controller
    {
        private readonly ILogger<ReportController> _logger;

        public ReportController(ILogger<ReportController> logger)
        {
            _logger = logger;
        }

        [HttpGet]
        public IActionResult Default()
        {
            return View("DefaultReport");
        }
    }
}
