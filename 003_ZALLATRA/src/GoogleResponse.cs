/*
 * Shape of a JSON listing of Chrome builds. It holds a timestamp and, for each Version key, a
 * build with version, revision and per-platform download links for chrome and chromedriver.
 */
using System;
using System.Collections.Generic;

namespace ZALLATRA;

public class DownloadLink
{
    public string platform { get; set; }
    public string url { get; set; }
}

public class Downloads
{
    public List<DownloadLink> chrome { get; set; }
    public List<DownloadLink> chromedriver { get; set; }
}

public class BuildInfo
{
    public string version { get; set; }
    public string revision { get; set; }
    public Downloads downloads { get; set; }
}

public class ChromeDriverInfo
{
    public DateTime timestamp { get; set;}
    public Dictionary<Version, BuildInfo> builds { get; set; }
}
