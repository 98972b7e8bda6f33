using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

[Route("ui-api/myTimelines")]
[Authorize]
public class MyTimelinesController : Controller
{
    private readonly MyTimelinesControllerService _myTimelinesControllerService;

    public MyTimelinesController(MyTimelinesControllerService myTimelinesControllerService)
    {
        _myTimelinesControllerService = myTimelinesControllerService;
    }

    [HttpPost("{timelineKey}/merge")]
    public Task Merge(string timelineKey, CancellationToken cancellationToken)
    {
        return _myTimelinesControllerService.MergeTimelineIntoServerTagTimelineAsync(timelineKey, cancellationToken);
    }
}
