using System.Collections.Generic;

namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    /// <summary>
    /// The detectors of a monitor, as the Alerts tab lists them.
    /// </summary>
    public interface IDetectorList : IEnumerable<Detector>
    {
    }
}
